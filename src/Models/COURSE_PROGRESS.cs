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
        /// <summary>  
        /// Role name the progress is recorded for.  
        /// </summary>  
        /// <value>The role name.</value>  
        public string Role { get; set; }

        /// <summary>  
        /// Course code.  
        /// </summary>  
        /// <value>The course code.</value>  
        public string CourseCode { get; set; }

        /// <summary>  
        /// Module code.  
        /// </summary>  
        /// <value>The module code.</value>  
        public string ModuleCode { get; set; }

        /// <summary>  
        /// Course group.  
        /// </summary>  
        /// <value>The course group.</value>  
        public string CourseGroup { get; set; }

        /// <summary>  
        /// Titles of the completed pages.  
        /// </summary>  
        /// <value>The completed page titles.</value>  
        public List<string> CompletedPages { get; set; }
    }
}
