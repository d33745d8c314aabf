/*
 * Handles course data and progress: progress submission and queries, course groups, courses, test
 * questions, quick quiz question counts and digital test results. Most methods take an
 * ABLEVersion, but the two digital test result methods take none.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services
{
    public interface ICourseService
    {
        Task<CourseProgress> ProgressCourseAsync(CourseProgressSubmissionDto progression, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        /// <summary>
        /// A module is checked per role, within a given course group and course.
        /// </summary>
        Task<bool> ModuleCompletedAsync(string courseGroup, string courseCode, string moduleCode, string role, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        /// <summary>
        /// The ABLEVersion comes before the optional group, course and role filters, so a caller
        /// that skips a filter needs named arguments.
        /// </summary>
        Task<IEnumerable<CourseProgress>> GetCourseProgressAsync(ABLEVersion ableVersion, string courseGroup = null, string courseCode = null, string role = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<CourseGroup>> GetCourseGroupsAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<IEnumerable<Course>> GetCoursesAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<Course> GetCourseAsync(string code, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        /// <summary>
        /// The questions are fetched for one test content item, whose QuestionsUrl is an absolute
        /// URL.
        /// </summary>
        Task<CourseTestQuestions> GetQuestionsAsync(CourseTestContentItem testContentItem, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<int> GetTotalQuickQuizQuestionsAsync(string organisationCode, string courseGroup, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<IEnumerable<DigitalTestResult>> GetDigitalTestResultsAsync(string organisationCode, string role = null, CancellationToken cancellationToken = default);
        Task<DigitalTestResult> SubmitDigitalTestAttemptAsync(DigitalTestResultSubmissionDto attempt, string organisationCode, CancellationToken cancellationToken = default);
    }
}
