/*
 * Loads the digital test for one course module and the learner's current organisation role, turns
 * its questions into answer fields, then checks and submits the answers. OnInitializedAsync runs
 * FetchQuestionsAsync, which fills Fields, EditContext and ValidationMessages. SubmitAsync and
 * Retry use these with the null-forgiving operator, so they rely on a fetch that succeeded. An
 * HttpResponseException or missing test content sets DataFetchErrorOccurred instead of ending the
 * page. FailedResult holds a failed attempt until Retry clears it.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace ABLEWeb.Pages.DigitalTest
{
    /// <summary>
    /// The digital test of one course module: every question of the role's questions document as
    /// one field, submitted once all are answered. A pass is handed to OnPass; a fail shows the
    /// score with the option to try again.
    /// </summary>
    public partial class DigitalTestForm : ComponentBase
    {
        #region Parameters
        [Parameter]
        public string? CourseCode { get; set; }

        [Parameter]
        public string? ModuleCode { get; set; }

        [Parameter]
        public EventCallback<DigitalTestResult> OnPass { get; set; }
        #endregion

        #region Injections
        [Inject]
        private ICourseService CourseService { get; set; } = default!;
        [Inject]
        private IOrganisationService OrganisationService { get; set; } = default!;
        [Inject]
        private IAuthService AuthService { get; set; } = default!;
        #endregion

        #region Private fields
        private List<DigitalTestFormViewModelField>? Fields;
        private EditContext? EditContext;
        private ValidationMessageStore? ValidationMessages;
        private DigitalTestResult? FailedResult;
        private string? OrganisationCode;
        private string? Role;
        private bool Submitting;
        private bool DataFetchErrorOccurred;
        #endregion

        #region Page Load
        protected override async Task OnInitializedAsync()
        {
            try
            {
                await FetchQuestionsAsync();
            }
            catch (HttpResponseException)
            {
                // The exception is caught here, so the page can show its error state in place of
                // the form.
                DataFetchErrorOccurred = true;
            }
        }

        /// <summary>
        /// A missing module, digital test or content item for the role leads to the error view.
        /// </summary>
        private async Task FetchQuestionsAsync()
        {
            Task<ABLEVersion> ableVersionTask = AuthService.GetABLEVersionAsync();
            Task<UserOrganisationListItem> profileTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();
            // The version and the profile are fetched at the same time. Both are awaited before
            // .Result is read, so those reads do not block.
            await Task.WhenAll(ableVersionTask, profileTask);
            OrganisationCode = profileTask.Result.OrganisationCode;
            // This role name picks the role's content item and is also sent with the attempt.
            Role = profileTask.Result.Role.Name;

            Course course = await CourseService.GetCourseAsync(CourseCode!, ableVersionTask.Result);
            // Because of the null-conditional chain, a course with no modules, an unmatched module
            // or no digital test all give null. The module code and role are matched ignoring
            // case.
            CourseTestContentItem? testContent = course.Modules?.FirstOrDefault(x => x.Code.Equals(ModuleCode, StringComparison.OrdinalIgnoreCase))?
                .Tests?.FirstOrDefault(x => x.Type == CourseTestType.Digital)?
                .ContentItems.FirstOrDefault(x => x.Role.Equals(Role, StringComparison.OrdinalIgnoreCase));

            if (testContent is null)
            {
                DataFetchErrorOccurred = true;
                return;
            }

            CourseTestQuestions questions = await CourseService.GetQuestionsAsync(testContent, ableVersionTask.Result);
            Fields = questions.DigitalTestQuestions.Select(x => new DigitalTestFormViewModelField(x)).ToList();
            // The Fields list itself is the form model, and each field object is the model in its
            // FieldIdentifier, so each message belongs to one question.
            EditContext = new EditContext(Fields);
            ValidationMessages = new ValidationMessageStore(EditContext);
        }
        #endregion

        #region Events
        /// <summary>
        /// Every unanswered question gets its own message and nothing is sent until all are
        /// answered; the answers go in question order.
        /// </summary>
        private async Task SubmitAsync()
        {
            ValidationMessages!.Clear();
            foreach (DigitalTestFormViewModelField field in Fields!.Where(x => string.IsNullOrWhiteSpace(x.Value)))
            {
                ValidationMessages.Add(new FieldIdentifier(field, nameof(field.Value)), "Please answer this question.");
            }
            // This also runs when nothing was added, so messages cleared from the store stop
            // showing.
            EditContext!.NotifyValidationStateChanged();

            // This returns before Submitting is set, so a rejected form never shows a submitting
            // state.
            if (Fields.Any(x => string.IsNullOrWhiteSpace(x.Value)))
            {
                return;
            }

            Submitting = true;
            try
            {
                // The Value! is safe because the check above has rejected blank answers.
                var attempt = new DigitalTestResultSubmissionDto
                {
                    CourseCode = CourseCode!,
                    ModuleCode = ModuleCode!,
                    Role = Role!,
                    Answers = Fields.Select(x => x.Value!).ToList()
                };
                // No catch follows, so a failed submission still throws, and the finally block
                // resets Submitting.
                DigitalTestResult result = await CourseService.SubmitDigitalTestAttemptAsync(attempt, OrganisationCode!);

                if (result.Passed)
                {
                    // A pass leaves FailedResult as it is. What shows next is up to the OnPass
                    // handler.
                    await OnPass.InvokeAsync(result);
                }
                else
                {
                    FailedResult = result;
                }
            }
            finally
            {
                Submitting = false;
            }
        }

        /// <summary>
        /// Clears the answers and the failed result, so the same questions show again.
        /// </summary>
        private void Retry()
        {
            foreach (DigitalTestFormViewModelField field in Fields!)
            {
                // Nulling each answer makes the next SubmitAsync mark every question as unanswered
                // again.
                field.Value = null;
            }
            ValidationMessages!.Clear();
            FailedResult = null;
        }
        #endregion
    }
}
