using ABLEWeb.JsonConverters;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    /// <summary>
    /// Linear or Free navigation through course content, serialised through EnumJsonConverter.
    /// </summary>
    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CourseNavigationStyle
    {
        Linear,
        Free
    }

    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CourseProgressStyle
    {
        Mandatory,
        None
    }

    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CourseTestType
    {
        /// <summary>
        /// Display names differ from member names: Digital shows as "Test" and Confidence as
        /// "Quiz".
        /// </summary>
        [Display(Name = "Test")]
        Digital,
        [Display(Name = "Quiz")]
        Confidence
    }

    /// <summary>
    /// A course (or story) of an organisation: modules of pages and tests, each shown per role.
    /// </summary>
    public class Course
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string GroupKey { get; set; }
        public string OwnerCode { get; set; }
        public bool Story { get; set; }
        public bool FullScreen { get; set; }
        public string? BackgroundImage { get; set; }
        public string? Color { get; set; }
        public DateTime UpdatedTime { get; set; }
        public CourseNavigationStyle NavigationStyle { get; set; }
        public CourseProgressStyle ProgressStyle { get; set; }
        public IEnumerable<CourseModule> Modules { get; set; }

        /// <summary>
        /// Only courses with mandatory progress record which pages were done.
        /// </summary>
        public bool IsProgressible()
        {
            return ProgressStyle == CourseProgressStyle.Mandatory;
        }

        public bool HasContentAvailable(string roleName)
        {
            return Modules?.Any(x => x.GetPagesForRole(roleName).Any()) ?? false;
        }

        public bool HasTestsAvailable(CourseTestType type, string roleName)
        {
            return Modules?.Any(x => x.HasTestAvailable(type, roleName)) ?? false;
        }
    }

    /// <summary>
    /// A module of a course: its pages and its tests.
    /// </summary>
    public class CourseModule
    {
        public string Code { get; set; }
        public IEnumerable<CoursePage> Pages { get; set; }
        public IEnumerable<CourseTest>? Tests { get; set; }

        public IEnumerable<CoursePage> GetPagesForRole(string roleName)
        {
            return Pages?.Where(x => x.HasContent(roleName)) ?? Enumerable.Empty<CoursePage>();
        }

        /// <summary>
        /// Without a role name, any test of the type counts.
        /// </summary>
        public bool HasTestAvailable(CourseTestType type, string? roleName = null)
        {
            return Tests?.Any(x => x.Type == type &&
                (roleName is null || (x.ContentItems?.Any(y => y.Role.Equals(roleName, StringComparison.OrdinalIgnoreCase)) ?? false))) ?? false;
        }
    }

    /// <summary>
    /// A page of a module; its title is also its progress key.
    /// </summary>
    public class CoursePage
    {
        public string Title { get; set; }
        public IEnumerable<CoursePageContentItem> ContentItems { get; set; }

        public bool HasContent(string roleName)
        {
            return ContentItems?.Any(x => x.Role.Equals(roleName, StringComparison.OrdinalIgnoreCase)) ?? false;
        }
    }

    /// <summary>
    /// The page content one role sees, at a URL shown in a frame.
    /// </summary>
    public class CoursePageContentItem
    {
        public string Role { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// A digital test or confidence quiz of a module.
    /// </summary>
    public class CourseTest
    {
        public CourseTestType Type { get; set; }
        public IEnumerable<CourseTestContentItem> ContentItems { get; set; }
    }

    /// <summary>
    /// The questions document one role gets for a test, at an absolute URL.
    /// </summary>
    public class CourseTestContentItem
    {
        public string Role { get; set; }
        public string QuestionsUrl { get; set; }
    }

    /// <summary>
    /// A group of courses, shown as a tile on the course group selection.
    /// </summary>
    public class CourseGroup
    {
        public string GroupKey { get; set; }
        public string Name { get; set; }
        public string? BackgroundImage { get; set; }
        public string? Icon { get; set; }
    }
}
