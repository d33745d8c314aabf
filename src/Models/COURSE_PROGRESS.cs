using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Models
{
    /// <summary>
    /// A user's progress through the courses of a course group.
    /// </summary>
    public class CourseProgress
    {
        public IEnumerable<CourseProgressItem> Progress { get; set; }
    }

    /// <summary>
    /// A user's progress through one course, per module and role.
    /// </summary>
    public class CourseProgressItem
    {
        public string CourseCode { get; set; }
        public DateTime LastRead { get; set; }
        public IEnumerable<CourseModuleProgressItem> Progress { get; set; }

        /// <summary>
        /// True once the server marked the module done for the role.
        /// </summary>
        public bool Completed(string moduleCode, string roleName)
        {
            return GetModuleProgress(moduleCode, roleName)?.Completed ?? false;
        }

        /// <summary>
        /// The share (0 to 100) of the module pages the role sees that are done.
        /// </summary>
        public int GetCompletionPercentage(CourseModule module, string roleName)
        {
            List<CoursePage> pages = module.GetPagesForRole(roleName).ToList();
            CourseModuleProgressItem? moduleProgress = GetModuleProgress(module.Code, roleName);

            if (pages.Count == 0 || moduleProgress is null)
            {
                return 0;
            }

            return pages.Count(x => moduleProgress.PageCompleted(x.Title)) * 100 / pages.Count;
        }

        private CourseModuleProgressItem? GetModuleProgress(string moduleCode, string roleName)
        {
            return Progress?.FirstOrDefault(x => x.ModuleCode == moduleCode && x.Role.Equals(roleName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The pages of one module a role has done, in the order they were done.
    /// </summary>
    public class CourseModuleProgressItem
    {
        public string ModuleCode { get; set; }
        public string Role { get; set; }
        public List<string> CompletedPages { get; set; }
        public bool Completed { get; set; }

        /// <summary>
        /// Titles match ignoring case and redundant spacing.
        /// </summary>
        public bool PageCompleted(string pageTitle)
        {
            return CompletedPages?.Any(x => x.RemoveRedundantSpacing().Equals(pageTitle.RemoveRedundantSpacing(), StringComparison.OrdinalIgnoreCase)) ?? false;
        }
    }

    /// <summary>
    /// Data Transfer Object (DTO) - Course Progression (to ABLE (v3/v4) Services).
    /// </summary>
    public class CourseProgressSubmissionDto
    {
        public string Role { get; set; }
        public string CourseCode { get; set; }
        public string ModuleCode { get; set; }
        public string CourseGroup { get; set; }
        public List<string> CompletedPages { get; set; }
    }
}
