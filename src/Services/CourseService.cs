/*
 * Wraps the web API's course endpoints: progress submission and lookup, course groups, course
 * lists, single courses, test questions, quiz question totals and digital test results. Every
 * request goes through a named HttpClient chosen from the ABLE version, which comes either from a
 * parameter or from AuthService, and the JSON reply is deserialized into the return type.
 * ProgressCourseAsync and GetCourseProgressAsync need stored tokens and use an authenticated
 * client, while catalogue lookups use a plain client. ModuleCompletedAsync is built on
 * GetCourseProgressAsync. Most methods return null, 0 or false instead of sending when
 * cancellation was requested before the request.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using MShortt.NET.Helpers;
using MShortt.NET.Helpers.Exceptions;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using System.Linq.Expressions;

namespace ABLEWeb.Services
{
    public class CourseService : ICourseService
    {
        #region fields

        /// <summary>
        /// Supplies the access tokens, the user id claim and the user's ABLE version that the
        /// signed-in requests need.
        /// </summary>
        private readonly IAuthService AuthService;
        private readonly IHttpClientFactory HttpClientFactory;

        #endregion

        public CourseService(IAuthService authService, IHttpClientFactory httpClientFactory)
        {
            AuthService = authService;
            HttpClientFactory = httpClientFactory;
        }

        #region methods

        /// <summary>
        /// Sends the progression DTO as JSON in a PUT to courses/progression and returns the
        /// progress the API sends back. It needs a signed-in user, and returns null without sending
        /// when cancellation was requested first.
        /// </summary>
        public async Task<CourseProgress?> ProgressCourseAsync(CourseProgressSubmissionDto progression, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            AuthTokens tokens = await AuthService.GetTokensAsync(cancellationToken);

            // An AuthTokens equal to its default value is treated as no sign-in, so the call fails
            // before any client is created.
            if (tokens.Equals(default(AuthTokens)))
            {
                throw new NoLoginException();
            }

            // The ABLE version selects which named HttpClient registration the request uses.
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, tokens.AccessToken);

            HttpResponseMessage? response = cancellationToken.IsCancellationRequested ? null : await httpClient.PutAsJsonAsync("courses/progression", progression, cancellationToken);
            // A failed status never reaches the read: the client's handler throws an
            // HttpResponseException for it.
            return cancellationToken.IsCancellationRequested ? null : await response.Content.ReadFromJsonAsync<CourseProgress>();
        }

        /// <summary>
        /// Checks all four codes up front, then asks GetCourseProgressAsync for progress filtered
        /// by group, course and role. Only the first CourseProgress and its first progress item are
        /// examined, and Completed on that item gives the answer for the module code and role. A
        /// null at any step, such as no progress records, yields false.
        /// </summary>
        public async Task<bool> ModuleCompletedAsync(string courseGroup, string courseCode, string moduleCode, string role, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(courseGroup))
            {
                throw new NullEmptyWhiteSpaceException(nameof(courseGroup));
            }

            if (string.IsNullOrWhiteSpace(courseCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(courseCode));
            }

            if (string.IsNullOrWhiteSpace(moduleCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(moduleCode));
            }

            if (string.IsNullOrWhiteSpace(role))
            {
                throw new NullEmptyWhiteSpaceException(nameof(role));
            }

            CourseProgressItem? moduleProgress = (await GetCourseProgressAsync(ableVersion, courseGroup, courseCode, role, cancellationToken))?.FirstOrDefault()?.Progress?.FirstOrDefault();
            return moduleProgress?.Completed(moduleCode, role) ?? false;
        }

        /// <summary>
        /// Each non-blank filter becomes a query parameter, and the parameters are joined with
        /// '&amp;'. For example, courseGroup "G1" and role "Student" with no course code produce
        /// courses/progression?courseGroup=G1&amp;role=Student, and no filters produce plain
        /// courses/progression. Sign-in is required, as in ProgressCourseAsync.
        /// </summary>
        public async Task<IEnumerable<CourseProgress>?> GetCourseProgressAsync(ABLEVersion ableVersion, string? courseGroup = null, string? courseCode = null, string? role = null, CancellationToken cancellationToken = default)
        {
            AuthTokens tokens = await AuthService.GetTokensAsync(cancellationToken);

            if (tokens.Equals(default(AuthTokens)))
            {
                throw new NoLoginException();
            }

            List<string> queryParameters = new();

            if (!string.IsNullOrWhiteSpace(courseGroup))
            {
                queryParameters.Add($"courseGroup={courseGroup}");
            }

            if (!string.IsNullOrWhiteSpace(courseCode))
            {
                queryParameters.Add($"courseCode={courseCode}");
            }

            if (!string.IsNullOrWhiteSpace(role))
            {
                queryParameters.Add($"role={role}");
            }

            string queryString = queryParameters.Any() ? "?" + string.Join('&', queryParameters) : string.Empty;
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, tokens.AccessToken);

            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<IEnumerable<CourseProgress>>($"courses/progression{queryString}", cancellationToken);
        }

        /// <summary>
        /// Catalogue lookups such as this one use an unauthenticated named client, with the
        /// organisation code placed directly in the path.
        /// </summary>
        public async Task<IEnumerable<CourseGroup>?> GetCourseGroupsAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<IEnumerable<CourseGroup>>($"courses/groups/organisations/{organisationCode}", cancellationToken);
        }

        public async Task<IEnumerable<Course>?> GetCoursesAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<IEnumerable<Course>>($"courses/organisations/{organisationCode}?excludeStories=true&requestingPlatform=Web", cancellationToken);
        }

        public async Task<Course?> GetCourseAsync(string code, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<Course>($"courses/{code}", cancellationToken);
        }

        /// <summary>
        /// QuestionsUrl must be a well-formed absolute URI. Because it is absolute, it is requested
        /// as given rather than relative to the client's base address. Anything else, including a
        /// relative path, throws InvalidOperationException.
        /// </summary>
        public async Task<CourseTestQuestions?> GetQuestionsAsync(CourseTestContentItem testContentItem, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            if (Uri.IsWellFormedUriString(testContentItem.QuestionsUrl, UriKind.Absolute))
            {
                string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
                HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
                return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<CourseTestQuestions>(testContentItem.QuestionsUrl, cancellationToken);
            }
            else
            {
                throw new InvalidOperationException("Questions JSON URL invalid.");
            }
        }

        /// <summary>
        /// Reads the response body as text and parses it as an int, so a body that is not a plain
        /// integer throws FormatException. Returns 0 when cancellation was requested.
        /// </summary>
        public async Task<int> GetTotalQuickQuizQuestionsAsync(string organisationCode, string courseGroup, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            string? response = cancellationToken.IsCancellationRequested ? null : await httpClient.GetStringAsync($"courses/organisations/{organisationCode}/{courseGroup}/total-quiz-questions");
            return cancellationToken.IsCancellationRequested ? 0 : int.Parse(response);
        }

        /// <summary>
        /// Identifies the user by the Id claim and takes the ABLE version from AuthService rather
        /// than from a parameter. A blank user id throws NoLoginException unless cancellation was
        /// already requested. The role is URL-encoded, so "Year 7" is sent as role=Year+7, and with
        /// no role the path ends at the user id.
        /// </summary>
        public async Task<IEnumerable<DigitalTestResult>?> GetDigitalTestResultsAsync(string organisationCode, string? role = null, CancellationToken cancellationToken = default)
        {
            string userId = await AuthService.GetClaimAsync<string>(x => x.Id, cancellationToken);

            if (!cancellationToken.IsCancellationRequested && string.IsNullOrWhiteSpace(userId))
            {
                throw new NoLoginException();
            }

            ABLEVersion version = await AuthService.GetABLEVersionAsync(cancellationToken);

            string? query = null;

            if (!string.IsNullOrWhiteSpace(role))
            {
                query = $"?role={System.Net.WebUtility.UrlEncode(role)}";
            }

            string httpClientName = HttpClientMetadata.WebApi.GetName(version);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);

            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<IEnumerable<DigitalTestResult>>($"organisations/{organisationCode}/results/{userId}{query}", cancellationToken);
        }

        /// <summary>
        /// Posts a test attempt for the current user and returns the first result in the API's
        /// success response, or null if cancellation was requested before the post.
        /// </summary>
        public async Task<DigitalTestResult?> SubmitDigitalTestAttemptAsync(DigitalTestResultSubmissionDto attempt, string organisationCode, CancellationToken cancellationToken = default)
        {
            // The user id, ABLE version and tokens are fetched concurrently. After WhenAll all
            // three have completed, so reading Result does not block. If any lookup fails, WhenAll
            // rethrows and nothing is posted.
            Task<string> userIdTask = AuthService.GetClaimAsync<string>(x => x.Id, cancellationToken);
            Task<ABLEVersion> ableVersionTask = AuthService.GetABLEVersionAsync(cancellationToken);
            Task<AuthTokens> tokensTask = AuthService.GetTokensAsync(cancellationToken);

            await Task.WhenAll(userIdTask, ableVersionTask, tokensTask);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersionTask.Result);
            HttpClient httpClient = cancellationToken.IsCancellationRequested ? null : HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, tokensTask.Result.AccessToken);

            DigitalTestResult result = null;

            if (!cancellationToken.IsCancellationRequested)
            {
                // The user id goes into the path and the attempt is the JSON body. First takes the
                // first entry of Results and throws InvalidOperationException if that list is
                // empty.
                DigitalTestResultSubmissionSuccessDto submissionResult = await (await httpClient.PostAsJsonAsync($"appuser/{organisationCode}/{userIdTask.Result}/results", attempt)).Content.ReadFromJsonAsync<DigitalTestResultSubmissionSuccessDto>();
                result = submissionResult.Results.First();
            }

            return result;
        }

        #endregion
    }
}
