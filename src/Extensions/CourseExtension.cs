using ABLEWeb.Models;

namespace ABLEWeb.Extensions
{
    public static class CourseExtension
    {
        /// <summary>
        /// Gives each course's completion percentage (0 to 100) for the role, keyed by course code;
        /// a course with no progress item is at 0.
        /// </summary>
        public static IDictionary<string, int> CalculateCompletionPercentages(this IEnumerable<Course> courses, IEnumerable<CourseProgressItem> progress, string roleName)
        {
            Dictionary<string, int> percentages = new();

            foreach (Course course in courses)
            {
                CourseProgressItem? item = progress.FirstOrDefault(x => x.CourseCode == course.Code);
                // The first module is the one progress is measured against, as on the dashboard.
                percentages[course.Code] = item is null ? 0 : item.GetCompletionPercentage(course.Modules.First(), roleName);
            }

            return percentages;
        }
    }
}
