/*
 * Renders the page for one course module's digital test, showing either the test form or a result
 * card. On initialization it loads the current organisation and role, then, unless the retake
 * query flag is set, fetches the user's results and keeps the newest one for this course and
 * module. A non-null Result switches the render from the form to the result card. Passing the form
 * shows a congratulation modal and then stores the returned result, while the card's retake
 * callback clears Result to bring the form back. The static GetUrl overloads build links to this
 * route after checking the course and module codes.
 */
using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Common.Enums;
using System.Diagnostics.CodeAnalysis;
using ABLEWeb.Modals;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages.DigitalTest
{
    [Route("/digitaltests/{CourseCode}/{ModuleCode}")]
    public class DigitalTest : ComponentBase
    {
        /// <summary>
        /// The GetUrl overloads and the Retake binding share this query key, so the links they
        /// build and the page read the same name.
        /// </summary>
        public const string RetakeQueryParameterName = "retake";

        /// <summary>
        /// Null shows the form; any value shows the result card and changes the heading to
        /// "Certificate".
        /// </summary>
        private DigitalTestResult? Result;
        private string? Role;
        private string? OrganisationCode;

        [Parameter]
        public string? CourseCode { get; set; }
        [Parameter]
        public string? ModuleCode { get; set; }
        [Parameter]
        [SupplyParameterFromQuery(Name = RetakeQueryParameterName)]
        public bool Retake { get; set; }

        [Inject]
        private IModalHelperService ModalHelperService { get; set; } = default!;
        [Inject]
        private IAuthService AuthService { get; set; } = default!;
        [Inject]
        private IOrganisationService OrganisationService { get; set; } = default!;
        [Inject]
        private ICourseService CourseService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddAttribute(1, "Heading", Result is null ? "Digital Test" : "Certificate");
            // InitializeViewAsync is handed to PageTemplate as its initialization callback, and it
            // sets OrganisationCode and Role before GetExistingResultAsync reads them.
            builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "row");
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "col");

                if (Result is null)
                {
                    content.OpenComponent<DigitalTestForm>(8);
                    content.AddAttribute(9, "CourseCode", CourseCode);
                    content.AddAttribute(10, "ModuleCode", ModuleCode);
                    content.AddAttribute(11, "OnPass", EventCallback.Factory.Create<DigitalTestResult>(this, HandleSuccessfulSubmissionAsync));
                    content.CloseComponent();
                }
                else
                {
                    content.OpenElement(12, "div");
                    content.AddAttribute(13, "class", "row");
                    content.OpenElement(14, "div");
                    content.AddAttribute(15, "class", "col");
                    content.OpenComponent<DigitalTestResultCard>(16);
                    content.AddAttribute(17, "Result", Result);
                    // Clearing Result re-renders the form in place without reloading, so a retake
                    // from the card works even when the URL had retake=False.
                    content.AddAttribute(18, "OnRetakeTest", EventCallback.Factory.Create(this, () => { Result = null; }));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected async Task InitializeViewAsync()
        {
            // Get session details required for further processing
            var activeRole = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            OrganisationCode = activeRole.OrganisationCode;
            Role = activeRole.Role.Name;

            // With retake=True any stored result is ignored and the form is shown straight away.
            if (!Retake)
            {
                Result = await GetExistingResultAsync();
            }
        }

        private async Task HandleSuccessfulSubmissionAsync(DigitalTestResult result)
        {
            // Give a pass message to user then move on with result onscreen
            var parameters = new MessageModalParameters
            {
                RenderHtml = true,
                Content = "<p>You have received a passing mark in your knowledge test. "
                    + "Click the button below to access your result.</p>"
                    + "<p>You will also be sent an email with your certificate attached!</p>",
                CloseButtonText = "View Result"
            };

            await ModalHelperService.ShowMessageAsync(parameters, "Congratulations!");

            // The result card replaces the form however the modal is closed.
            Result = result;
        }

        private async Task<DigitalTestResult?> GetExistingResultAsync()
        {
            // Results are fetched for the whole organisation and role, then narrowed here to this
            // page's course and module, ignoring case.
            var existingResults = await CourseService.GetDigitalTestResultsAsync(OrganisationCode, Role);

            // For example, two matching results submitted at 10:00 and 11:00 return the 11:00 one.
            // No match, or a null list from the service, returns null and so shows the form.
            return existingResults?
                .Where(x => x.Course.Equals(CourseCode, StringComparison.OrdinalIgnoreCase)
                         && x.Module.Equals(ModuleCode, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.SubmitTime)
                .FirstOrDefault();
        }

        /// <summary>
        /// A blank moduleCode falls back to the course's first module, and First throws if the
        /// course has none. Otherwise the code must equal a module code exactly, with case counted,
        /// or an ArgumentException is thrown.
        /// </summary>
        public static string GetUrl(Course course, bool retakeTest, [AllowNull] string moduleCode = null)
        {
            if (string.IsNullOrWhiteSpace(moduleCode))
            {
                moduleCode = course.Modules.First().Code;
            }
            else
            {
                if (!course.Modules.Any(x => x.Code == moduleCode))
                {
                    throw new ArgumentException("A module with the specified code does not exist.", nameof(moduleCode));
                }
            }

            return GetUrl(course.Code, retakeTest, moduleCode);
        }

        public static string GetUrl(string courseCode, bool retakeTest, [AllowNull] string moduleCode = null)
        {
            if (string.IsNullOrWhiteSpace(courseCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(courseCode));
            }
            if (string.IsNullOrWhiteSpace(moduleCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(moduleCode));
            }

            // A bool is formatted as "True" or "False", so GetUrl("ABC", true, "M1") returns
            // "/digitaltests/ABC/M1?retake=True".
            var urlQueryParameter = $"?{RetakeQueryParameterName}={retakeTest}";

            return $"/digitaltests/{courseCode}/{moduleCode}{urlQueryParameter}";
        }
    }
}
