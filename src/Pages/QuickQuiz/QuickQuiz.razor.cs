/*
 * Shows a true/false quick quiz for one course module as a Blazor component whose markup is built
 * by hand in code. Initialisation loads the version, organisation code and role, and parameter
 * setting then fetches the course and questions and builds a shuffled view model. Rendering reads
 * only ViewModel and CurrentFieldIndex, and the button callbacks change those two before Blazor
 * re-renders. Finishing opens a modal that either reshuffles the quiz or goes on to the module's
 * digital test when it is unlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using ABLEWeb.Modals;
using ABLEWeb.Pages.DigitalTest;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MShortt.NET.Helpers.Exceptions;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages.QuickQuiz
{
    /// <summary>
    /// Both route segments bind to the CourseCode and ModuleCode parameters below, and GetUrl
    /// builds paths in this same shape.
    /// </summary>
    [Route("/quickquizzes/{CourseCode}/{ModuleCode}")]
    public class QuickQuiz : ComponentBase
    {
        #region fields

        [Parameter] 
        public string CourseCode { get; set; }
        [Parameter]
        public string ModuleCode { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IModalHelperService ModalHelperService { get; set; }
        [Inject]
        private IModalService ModalService { get; set; }
        [Inject]
        private IJSHelperService JavaScriptHelperService { get; set; }
        [Inject]
        private ICourseService CourseService { get; set; }
        [Inject]
        private IOrganisationService OrganisationService { get; set; }
        [Inject]
        private IAuthService AuthService { get; set; }
        
        /// <summary>
        /// Recomputed on every access from Course, so it must not be read before
        /// FetchCourseDataAsync has assigned Course; the module code is matched without regard to
        /// case.
        /// </summary>
        private CourseModule Module => Course.Modules?.FirstOrDefault(x => x.Code.Equals(ModuleCode, StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// The module's test of the Confidence type, which holds the per-role question content.
        /// </summary>
        private CourseTest Test => Module.Tests?.FirstOrDefault(x => x.Type == CourseTestType.Confidence);
        /// <summary>
        /// Content for the user's role, matched without regard to case; null when the role has no
        /// content, which FetchCourseDataAsync treats as an invalid state.
        /// </summary>
        private CourseTestContentItem TestContent => Test?.ContentItems.FirstOrDefault(x => x.Role.Equals(Role, StringComparison.OrdinalIgnoreCase));
        private ABLEVersion ABLEVersion;
        private string Role;
        private string OrganisationCode;
        /// <summary>
        /// Holds the shuffled question fields; it stays null until the first successful fetch, and
        /// rendering shows nothing until then.
        /// </summary>
        private ConfidenceTestViewModel ViewModel;
        /// <summary>
        /// Zero-based position in ViewModel.Fields of the question on screen; it is reset to 0 each
        /// time the view model is rebuilt.
        /// </summary>
        private int CurrentFieldIndex;
        
        private Course Course;
        private CourseTestQuestions Questions;
        /// <summary>
        /// Upper limit on how many questions one round shows, applied in CreateViewModel.
        /// </summary>
        private int TotalQuestions;
        /// <summary>
        /// Set during the fetch; decides whether the Finish modal navigates to the digital test or
        /// shows the locked message.
        /// </summary>
        private bool DigitalTestUnlocked;

        /// <summary>
        /// Both flags are set only by OnParametersSetAsync: the first switches the page to an error
        /// message, and the second blocks a fetch from starting while another is still in progress.
        /// </summary>
        private bool DataFetchErrorOccurred;
        private bool DataFetchInProgress;

        /// <summary>
        /// Added as a value-less attribute on every element opened here, and written literally into
        /// the raw markup strings, so that scoped CSS rules match.
        /// </summary>
        private const string CssScope = "b-25shyt32da";

        #endregion
        
        #region required overridden methods

        /// <summary>
        /// Blazor runs this before OnParametersSetAsync, so Role, OrganisationCode and ABLEVersion
        /// are ready when the fetch uses them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            ABLEVersion = await AuthService.GetABLEVersionAsync();
            OrganisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            UserOrganisationListItem organisation = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            Role = organisation.Role.Name;
        }

        /// <summary>
        /// Route values are required; a missing one throws before any fetch starts.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if(string.IsNullOrWhiteSpace(CourseCode)) throw new NullEmptyWhiteSpaceException(nameof(CourseCode));
            if(string.IsNullOrWhiteSpace(ModuleCode)) throw new NullEmptyWhiteSpaceException(nameof(ModuleCode));

            // A parameter change that arrives while an earlier fetch is still awaiting is ignored
            // rather than starting a second one.
            if (DataFetchInProgress) return;
            
            // Refetches on first load or when the route codes no longer match the loaded course or
            // module. TestContent is filtered by Role, so the role test fails only when no content
            // was found for it.
            bool dataHasChanged = Course is null
                                  || !CourseCode.Equals(Course.Code, StringComparison.OrdinalIgnoreCase)
                                  || !ModuleCode.Equals(Module?.Code, StringComparison.OrdinalIgnoreCase)
                                  || !Role.Equals(TestContent?.Role, StringComparison.OrdinalIgnoreCase);

            if (!dataHasChanged) return;

            try
            {
                // Clearing the error flag here lets a later successful fetch replace an earlier
                // error message.
                DataFetchInProgress = true;
                DataFetchErrorOccurred = false;
                await FetchCourseDataAsync();
                CreateViewModel();
            }
            catch (Exception ex) when(ex.GetType() == typeof(HttpResponseException) || ex.GetType() == typeof(InvalidComponentStateException))
            {
                DataFetchErrorOccurred = true;
            }
            finally
            {
                // Runs on success and failure alike, so a failed fetch never blocks later ones.
                DataFetchInProgress = false;
            }
        }

        /// <summary>
        /// Wraps all content in PageTemplate, passing BuildPageContent as its ChildContent so it
        /// runs each time the template renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddAttribute(1, "Heading", "Quick Quiz");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }
        #endregion

        #region rendering

        /// <summary>
        /// Uses sequence, sequence + 1 and sequence + 2, which is why callers space their sequence
        /// numbers by five. The element is left open, and the caller must close it.
        /// </summary>
        private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass)
        {
            builder.OpenElement(sequence, elementName);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, CssScope);
        }

        private static void CloseElements(RenderTreeBuilder builder, int count)
        {
            for (int i = 0; i < count; i++) builder.CloseElement();
        }

        private void BuildPageContent(RenderTreeBuilder builder)
        {
            // The error message takes precedence and skips the view model entirely.
            if (DataFetchErrorOccurred)
            {
                builder.OpenComponent<ErrorMessage>(0);
                builder.AddAttribute(1, "Large", true);
                builder.CloseComponent();
                return;
            }

            // Nothing is drawn while the first fetch is pending or if it failed before the view
            // model was built.
            if (ViewModel is null) return;

            // Five outer wrappers up to the card; the card title closes everything it opens.
            OpenScopedElement(builder, 10, "div", "row");
            OpenScopedElement(builder, 15, "div", "col");
            OpenScopedElement(builder, 20, "div", "row");
            OpenScopedElement(builder, 25, "div", "col");
            OpenScopedElement(builder, 30, "div", "card");

            BuildCardTitle(builder);

            // Five inner wrappers; both columns are drawn inside the innermost row.
            OpenScopedElement(builder, 40, "div", "card-body");
            OpenScopedElement(builder, 45, "div", "container quick-quiz-container");
            OpenScopedElement(builder, 50, "div", "row");
            OpenScopedElement(builder, 55, "div", "col");
            OpenScopedElement(builder, 60, "div", "row");

            // Every styling helper and both column builders read this same field, so the whole
            // view reflects the one question.
            ConfidenceTestViewModelField currentField = ViewModel.Fields.ElementAt(CurrentFieldIndex);
            string backgroundStyling = GetBackgroundColourStyling();
            string borderStyling = GetBorderStyling();
            string fontStyling = GetFontStyling();

            BuildQuestionColumn(builder, currentField, backgroundStyling, borderStyling, fontStyling);
            BuildAnswerColumn(builder, currentField, backgroundStyling, borderStyling, fontStyling);

            // Closes the five inner wrappers, so the footer sits inside the card but after the
            // card body.
            CloseElements(builder, 5);

            BuildFooter(builder, currentField);

            // Closes the five outer wrappers opened at the top.
            CloseElements(builder, 5);
        }

        private void BuildCardTitle(RenderTreeBuilder builder)
        {
            // Seven elements are opened here, the last being the back icon inside the heading
            // after the course name, and all seven are closed together at the end.
            OpenScopedElement(builder, 100, "div", "card-title");
            OpenScopedElement(builder, 105, "div", "row");
            OpenScopedElement(builder, 110, "div", "col");
            OpenScopedElement(builder, 115, "div", "row");
            OpenScopedElement(builder, 120, "div", "col");
            OpenScopedElement(builder, 125, "h4", "m-4");
            builder.AddContent(130, Course.Name);
            OpenScopedElement(builder, 135, "i", "fa fa-angle-left float-start me-3 mt-1 interactive");
            // The back arrow steps back through browser history through the JavaScript helper, not
            // through NavigationManager.
            builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JavaScriptHelperService.GoBackAsync()));
            CloseElements(builder, 7);
        }

        private void BuildQuestionColumn(RenderTreeBuilder builder, ConfidenceTestViewModelField currentField, string backgroundStyling, string borderStyling, string fontStyling)
        {
            OpenScopedElement(builder, 200, "div", "col-md-6 d-flex flex-column");
            OpenScopedElement(builder, 205, "div", "card quiz-question-card flex-grow-1");
            // Before an answer both parts are empty, so the style is just ";". After an answer it
            // takes the result colour and a transparent left border.
            builder.AddAttribute(208, "style", backgroundStyling + ";" + borderStyling);
            OpenScopedElement(builder, 210, "div", "card-body h-100");
            OpenScopedElement(builder, 215, "div", "row h-100");
            OpenScopedElement(builder, 220, "div", "col quiz-question-box");

            // An answered question swaps the question text for the result GIF and the explanation.
            bool answered = currentField.Value.HasValue;
            if (answered)
            {
                // Picks the GIF from whether the stored answer was right, for example
                // correct_answer.gif after a right answer.
                string gifName = currentField.Correct ? "correct_answer" : "wrong_answer";
                OpenScopedElement(builder, 225, "img", "mb-3 quiz-gif-sizing");
                builder.AddAttribute(228, "src", $"images/quick-quizzes/{gifName}.gif");
                builder.AddAttribute(229, "alt", "answer icon");
                builder.CloseElement();
            }

            OpenScopedElement(builder, 230, "h3", "quiz-question-text");
            builder.AddAttribute(233, "style", fontStyling + ";font-weight: 600");
            if (answered)
            {
                OpenScopedElement(builder, 235, "div", "quiz-answer-text");
                builder.AddContent(238, currentField.CorrespondingQuestion.Explanation);
                builder.CloseElement();
            }
            else
            {
                // Raw markup does not pass through OpenScopedElement, so the scope attribute is
                // written into the string by hand.
                builder.AddMarkupContent(240, "<div class=\"row\" b-25shyt32da><div class=\"col text-center align-content-around\" b-25shyt32da><img class=\"quiz-question-icon\" src=\"/images/quick-quizzes/question_icon.png\" alt=\"question icon\" b-25shyt32da></div></div>");
                OpenScopedElement(builder, 245, "div", "row");
                OpenScopedElement(builder, 250, "div", "col");
                builder.AddContent(255, currentField.CorrespondingQuestion.Question);
                CloseElements(builder, 2);
            }

            // Closes the column, card, card body, row, column and heading opened in this method.
            CloseElements(builder, 6);
        }

        private void BuildAnswerColumn(RenderTreeBuilder builder, ConfidenceTestViewModelField currentField, string backgroundStyling, string borderStyling, string fontStyling)
        {
            OpenScopedElement(builder, 300, "div", "col-md-6 d-flex flex-column");
            OpenScopedElement(builder, 305, "div", "card flex-grow-1 quiz-actionbuttons-card");
            builder.AddAttribute(308, "style", borderStyling);

            OpenScopedElement(builder, 310, "div", "card-title quiz-question-total-title bg-transparent");
            OpenScopedElement(builder, 315, "div", "row");
            OpenScopedElement(builder, 320, "div", "col text-end");
            OpenScopedElement(builder, 325, "h4", "text-main quiz-question-total-text");
            // Displays as one-based, for example "3/10" when CurrentFieldIndex is 2 and there are
            // ten fields.
            builder.AddContent(328, CurrentFieldIndex + 1);
            builder.AddContent(329, "/");
            builder.AddContent(330, ViewModel.Fields.Count);
            CloseElements(builder, 4);

            OpenScopedElement(builder, 335, "div", "card-body");
            OpenScopedElement(builder, 340, "div", "row");
            OpenScopedElement(builder, 345, "div", "col quick-quiz-buttons");

            // Only the button matching the stored answer gets the result colour and white text.
            // For example, a correct True answer colours the True button, and False stays
            // unstyled.
            string answeredStyling = backgroundStyling + ";" + fontStyling;
            BuildAnswerButton(builder, 350, "btn btn-block true-button", "True", true, currentField.Value == true ? answeredStyling : string.Empty);
            BuildAnswerButton(builder, 370, "btn btn-block false-button", "False", false, currentField.Value == false ? answeredStyling : string.Empty);

            // Closes the three card-body wrappers plus the card and the column.
            CloseElements(builder, 5);
        }

        /// <summary>
        /// Uses sequence numbers from sequence to sequence + 15, so its two calls are spaced twenty
        /// apart.
        /// </summary>
        private void BuildAnswerButton(RenderTreeBuilder builder, int sequence, string cssClass, string text, bool answer, string styling)
        {
            OpenScopedElement(builder, sequence, "div", "row");
            OpenScopedElement(builder, sequence + 5, "div", "col");
            OpenScopedElement(builder, sequence + 10, "button", cssClass);
            builder.AddAttribute(sequence + 13, "style", styling);
            // The lambda captures this button's own answer value, so each button records its own
            // choice.
            builder.AddAttribute(sequence + 14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCurrentFieldAnswer(answer)));
            builder.AddContent(sequence + 15, text);
            CloseElements(builder, 3);
        }

        private void BuildFooter(RenderTreeBuilder builder, ConfidenceTestViewModelField currentField)
        {
            OpenScopedElement(builder, 400, "div", "card-footer quiz-page-footer border-0 bg-transparent");
            OpenScopedElement(builder, 405, "div", "row");

            OpenScopedElement(builder, 410, "div", "col text-start");
            OpenScopedElement(builder, 415, "button", "btn btn-main quiz-page-footer-btns");
            // Previous is disabled on the first question, so the index cannot step below zero from
            // here.
            builder.AddAttribute(418, "disabled", CurrentFieldIndex == 0);
            builder.AddAttribute(419, "id", "prev");
            builder.AddAttribute(420, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCurrentFieldIndex(CurrentFieldIndex - 1)));
            builder.AddContent(421, "Previous Question");
            CloseElements(builder, 2);

            OpenScopedElement(builder, 425, "div", "col text-center");
            OpenScopedElement(builder, 430, "button", "btn quiz-page-footer-btns refresh-questions-btn");
            // Rebuilds the view model straight away, discarding all answers and reshuffling, with
            // no confirmation.
            builder.AddAttribute(433, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateViewModel));
            builder.AddMarkupContent(434, "<img class=\"refresh-questions-btn-icon\" src=\"/images/quick-quizzes/refresh_icon.png\" b-25shyt32da>Refresh Questions");
            CloseElements(builder, 2);

            OpenScopedElement(builder, 440, "div", "col text-end");
            // Finish replaces Next as soon as every field has a value, whichever question is on
            // screen.
            if (ViewModel.Fields.All(x => x.Value.HasValue))
            {
                OpenScopedElement(builder, 445, "button", "btn btn-main quiz-page-footer-btns");
                builder.AddAttribute(448, "id", "next");
                builder.AddAttribute(449, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCompletionModalAsync));
                builder.AddContent(450, "Finish");
                builder.CloseElement();
            }
            else
            {
                // Next stays disabled until the current question is answered, and on the index
                // that GetFinalIndexNumber returns.
                bool nextDisabled = CurrentFieldIndex == ViewModel.Fields.GetFinalIndexNumber() || !currentField.Value.HasValue;
                OpenScopedElement(builder, 455, "button", "btn btn-main quiz-page-footer-btns");
                builder.AddAttribute(458, "id", "next");
                builder.AddAttribute(459, "disabled", nextDisabled);
                builder.AddAttribute(460, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCurrentFieldIndex(CurrentFieldIndex + 1)));
                builder.AddContent(461, "Next Question");
                builder.CloseElement();
            }

            // Closes the right-hand column, the row and the footer.
            CloseElements(builder, 3);
        }

        #endregion
        
        #region component specific methods
        private async Task FetchCourseDataAsync()
        {
            // Course must be assigned first, because Module and TestContent below are computed
            // from it.
            Course = await CourseService.GetCourseAsync(CourseCode, ABLEVersion);
            // The course must belong to the user's organisation and have content for this module
            // and role; otherwise the caller shows the error message.
            if (!Course.OwnerCode.Equals(OrganisationCode, StringComparison.OrdinalIgnoreCase)
                || Module is null 
                || TestContent is null)
            {
                throw new InvalidComponentStateException();
            }
            
            Questions = await CourseService.GetQuestionsAsync(TestContent, ABLEVersion);
            TotalQuestions = await CourseService.GetTotalQuickQuizQuestionsAsync(OrganisationCode, Course.GroupKey, ABLEVersion);
            // Short-circuits: a course that is not progressible counts as unlocked without asking
            // whether the module was completed.
            DigitalTestUnlocked = !Course.IsProgressible() || await CourseService.ModuleCompletedAsync(Course.GroupKey, Course.Code, ModuleCode, Role, ABLEVersion);
        }

        private void SetCurrentFieldAnswer(bool answer)
        {
            ConfidenceTestViewModelField currentField = ViewModel.Fields.ElementAt(CurrentFieldIndex);
            
            // An answer cannot be changed once given; later clicks on either button do nothing.
            if(currentField.Value.HasValue) return;
            
            currentField.Value = answer;
        }

        private void SetCurrentFieldIndex(int fieldIndex)
        {
            // Rejects negative indexes only; the disabled footer buttons keep the index from going
            // past the last field.
            CurrentFieldIndex = fieldIndex >= 0 ? fieldIndex : throw new ArgumentOutOfRangeException();
        }

        private string GetBackgroundColourStyling()
        {
            ConfidenceTestViewModelField currentField = ViewModel.Fields.ElementAt(CurrentFieldIndex);
            
            // No colour before an answer; afterwards the colour depends on whether the answer was
            // correct.
            if(!currentField.Value.HasValue) return string.Empty;
            else if(!currentField.Correct) return "background-color: #ac1a33";
            else return "background-color: #21643e";
        }

        private string GetFontStyling()
        {
            ConfidenceTestViewModelField currentField = ViewModel.Fields.ElementAt(CurrentFieldIndex);
            
            // Black text suits the plain background of an unanswered question, and white text
            // suits the coloured background after an answer.
            if(!currentField.Value.HasValue) return "color: black";
            else return "color: white";
        }

        private string GetBorderStyling()
        {
            ConfidenceTestViewModelField currentField = ViewModel.Fields.ElementAt(CurrentFieldIndex);
            
            // After an answer the left border is made transparent, and this string is applied to
            // both cards.
            if(!currentField.Value.HasValue) return string.Empty;
            else return "border-left: transparent";
        }
        
        #endregion
        
        #region static methods

        public static string GetUrl(Course course, string moduleCode = null)
        {
            // Defaults to the first module. An explicit code must match a module exactly,
            // including case, unlike the case-insensitive lookup the page itself uses.
            if (string.IsNullOrWhiteSpace(moduleCode)) moduleCode = course.Modules.First().Code;
            else if (!course.Modules.Any(x => x.Code == moduleCode)) throw new ArgumentException("A module with the specified code does not exist.", nameof(moduleCode));
            
            return GetUrl(course.Code, moduleCode);
        }
        
        /// <summary>
        /// Despite the null default, a missing module code throws, so callers of this overload must
        /// always pass one.
        /// </summary>
        public static string GetUrl(string courseCode, string moduleCode = null)
        {
            if (string.IsNullOrWhiteSpace(courseCode)) throw new NullEmptyWhiteSpaceException(nameof(courseCode));
            if (string.IsNullOrWhiteSpace(moduleCode)) throw new NullEmptyWhiteSpaceException(nameof(moduleCode));
            
            return "/quickquizzes/" + courseCode + "/" + moduleCode;
        }

        #endregion
        
        #region private methods

        private async Task ShowCompletionModalAsync()
        {
            // The digital-test button is offered only when the module has a digital test for the
            // user's role. Whether that test is unlocked is checked only after it is chosen.
            bool enableDigitalTest = Module.HasTestAvailable(CourseTestType.Digital, Role);

            List<MultiButtonModalButton> buttons = new List<MultiButtonModalButton>();
            if (enableDigitalTest) buttons.Add(new MultiButtonModalButton
            {
                Text = "Take Digital Test",
                Styling = "btn-main w-100"
            });
            
            MultiButtonModalButton refreshQuestionsButton = new MultiButtonModalButton
            {
                Text = "Refresh Questions",
                Styling = "btn-secondary w-100"
            };
            // Refresh is always the last button, and this instance is kept so the chosen button
            // can be identified by reference.
            buttons.Add(refreshQuestionsButton);

            MultiButtonModalParameters modalParameters = new MultiButtonModalParameters
            {
                Message = enableDigitalTest
                    ? "This quick quiz is now complete! You can take the digital test to receive a certificate, or refresh the questions to go again."
                    : "This quick quiz is now complete! You can refresh the questions to go again.",
                Buttons = buttons
            };
            
            ModalResult modalResult = await ModalHelperService.ShowMultiButtonModalAsync(modalParameters, "Quick Quiz Complete!", ModalService);
            // A dismissed or cancelled modal leaves the finished quiz on screen unchanged.
            if(!modalResult.Confirmed) return;
            
            // Any confirmed button other than refresh can only be the digital-test button, since
            // at most two are added.
            if ((MultiButtonModalButton)modalResult.Data == refreshQuestionsButton)
            {
                CreateViewModel();
            }
            else
            {
                // An unlocked test navigates away; a locked one shows a modal explaining why and
                // stays on the page.
                if (DigitalTestUnlocked)
                {
                    string digitalTestUrl = DigitalTest.DigitalTest.GetUrl(Course, true, ModuleCode);
                    NavigationManager.NavigateTo(digitalTestUrl);
                }
                else await ModalHelperService.ShowDigitalTestLockedModalAsync(Course, ModalService);
            }
        }

        /// <summary>
        /// Shuffles every question and keeps the first TotalQuestions. For example, 40 questions
        /// with a limit of 10 give ten random ones, and a limit above the available count keeps
        /// them all.
        /// </summary>
        private void CreateViewModel()
        {
            List<ConfidenceTestViewModelField> fields = Questions.ConfidenceTestQuestions.Select(x => new ConfidenceTestViewModelField(x)).Shuffle().Take(TotalQuestions).ToList();
            ViewModel = new ConfidenceTestViewModel(fields);
            // Resetting to 0 keeps the index inside the new field list, which may be shorter than
            // the old one.
            CurrentFieldIndex = 0;
        }

        #endregion
    }
}
