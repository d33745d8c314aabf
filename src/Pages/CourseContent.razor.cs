using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Modals;
using ABLEWeb.Pages.DigitalTest;
using ABLEWeb.Pages.MyCourses;
using ABLEWeb.Pages.QuickQuiz;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using IneqeComponentLibrary.BootstrapTooltip;
using IneqeComponentLibrary.Loader;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MShortt.NET.Helpers.Exceptions;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages;

/// <summary>
/// Provides an interactive view for a course's content to the user.
/// </summary>
[Route("/courses/{CourseCode}/{ModuleCode}/content")]
public class CourseContent : ComponentBase
{
    #region Loader
    /// <summary>
    /// The loader service to utilise when navigating and loading modules/etc.
    /// </summary>
    [Inject]
    private IneqeLoaderService LoaderService { get; set; }
    #endregion
    #region NavigationManager
    /// <summary>
    /// The navigation manager to utilise when navigating between modules.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    #endregion
    #region Services
    /// <summary>
    /// The service for handling any modal popups in the UI.
    /// </summary>
    [Inject]
    private IModalHelperService ModalHelperService { get; set; }
    /// <summary>
    /// The service for handling any JS helpers.
    /// </summary>
    [Inject]
    private IJSHelperService JavaScriptHelperService { get; set; }
    /// <summary>
    /// The service for handling tasks concerning courses.
    /// </summary>
    [Inject]
    private ICourseService CourseService { get; set; }
    /// <summary>
    /// The service for handling tasks concerning the user's organisation.
    /// </summary>
    [Inject]
    private IOrganisationService OrganisationService { get; set; }
    /// <summary>
    /// The service for handling tasks concerning authentication.
    /// </summary>
    [Inject]
    private IAuthService AuthService { get; set; }
    #endregion
    /// <summary>
    /// The ID of the iframe.
    /// </summary>
    private const string IFrameId = "coursePageContent";
    /// <summary>
    /// The attribute that scopes the page's stylesheet to its elements.
    /// </summary>
    private const string CssScope = "b-jdhz3qztk3";
    /// <summary>
    /// The role being utilised for the current session by the user.
    /// </summary>
    private string Role;
    /// <summary>
    /// The course chosen for the specified <see cref="CourseCode"/>.
    /// </summary>
    private Course Course;
    /// <summary>
    /// The module chosen for the specified <see cref="ModuleCode"/>.
    /// </summary>
    private CourseModule Module;
    /// <summary>
    /// The pages of the module matching the role, if any.
    /// </summary>
    private IList<CoursePage> Pages;
    /// <summary>
    /// Gets a value that determines if the course has a quiz available.
    /// </summary>
    private bool HasQuiz;
    /// <summary>
    /// Gets a value that determines if the course has a digital test available.
    /// </summary>
    private bool HasTest;
    /// <summary>
    /// The user's progress of the current module, for the specified role.
    /// </summary>
    private CourseModuleProgressItem Progress;
    /// <summary>
    /// The index for the currently viewed page; the option chosen from the <see cref="Pages"/> list, if it's not empty.
    /// </summary>
    private int CurrentPageIndex;
    /// <summary>
    /// The version of ABLE the user's organisation has chosen to utilise.
    /// </summary>
    private ABLEVersion ABLEVersion;
    /// <summary>
    /// The course code of the course.
    /// </summary>
    [Parameter]
    public string CourseCode { get; set; }
    /// <summary>
    /// The code of the module.
    /// </summary>
    [Parameter]
    public string ModuleCode { get; set; }
    /// <summary>
    /// Returns the current page being viewed.
    /// </summary>
    private CoursePage? CurrentPage => this.Pages.IsNullOrEmpty() ? null : this.Pages.ElementAt(this.CurrentPageIndex);
    /// <summary>
    /// Gets a value that determines if the current page is the final page.
    /// </summary>
    private bool LastPage => this.CurrentPageIndex == this.Pages?.GetFinalIndexNumber();

    #region Layout
    /// <summary>
    /// Builds the page's layout within the page template.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tree is built by hand, so each sequence number must stay fixed for its call site.
        // OpenScopedElement uses three numbers per call, which is why the values passed to it step
        // by 3.
        builder.OpenComponent<PageTemplate>(0);
        builder.AddAttribute(1, "Heading", "My Courses");
        builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, this.InitializeViewAsync));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)this.RenderPageContent);
        builder.CloseComponent();
    }
    /// <summary>
    /// Renders the progression card alongside the content card.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    private void RenderPageContent(RenderTreeBuilder builder)
    {
        OpenScopedElement(builder, 10, "div", "row");
        OpenScopedElement(builder, 13, "div", "col");
        OpenScopedElement(builder, 16, "div", "row");

        builder.OpenComponent<MyCourses.Components.CourseProgressionCard>(19);
        builder.AddAttribute(20, "Course", this.Course);
        builder.AddAttribute(21, "Progress", this.Progress);
        builder.AddAttribute(22, "Role", this.Role);
        builder.AddAttribute(23, "CurrentPage", this.CurrentPage);
        // The index comes from the page's position in Pages. It only stays valid if the card hands
        // back one of the instances from this list.
        builder.AddAttribute(24, "CurrentPageChanged", EventCallback.Factory.Create<CoursePage>(this, x => this.CurrentPageIndex = this.Pages.IndexOf(x)));
        builder.CloseComponent();

        OpenScopedElement(builder, 25, "div", "col d-flex flex-column");
        OpenScopedElement(builder, 28, "div", "card course-content-card flex-grow-1");

        this.RenderTitle(builder);
        this.RenderBody(builder);
        this.RenderFooter(builder);

        // Five elements are still open here: the outer row, col and row, then the "col d-flex" and
        // card divs. The progression card and the content column both sit inside the inner row.
        CloseElements(builder, 5);
    }
    /// <summary>
    /// Renders the title of the current page, with a button for going back.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    private void RenderTitle(RenderTreeBuilder builder)
    {
        OpenScopedElement(builder, 100, "div", "card-title");
        OpenScopedElement(builder, 103, "div", "row");
        OpenScopedElement(builder, 106, "div", "col");
        OpenScopedElement(builder, 109, "div", "row");
        OpenScopedElement(builder, 112, "div", "col");
        OpenScopedElement(builder, 115, "h4", "m-4");

        // CurrentPage is null only when Pages is empty, and FetchCourseDataAsync throws in that
        // case.
        builder.AddContent(118, this.CurrentPage.Title);

        builder.OpenElement(119, "i");
        builder.AddAttribute(120, "class", "fa fa-angle-left float-start me-3 mt-1 interactive");
        builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await this.JavaScriptHelperService.GoBackAsync()));
        builder.AddAttribute(122, CssScope);
        builder.CloseElement();

        // Only the six scoped elements are closed here, because the icon element was closed on its
        // own.
        CloseElements(builder, 6);
    }
    /// <summary>
    /// Renders the content of the current page within an iframe.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    private void RenderBody(RenderTreeBuilder builder)
    {
        OpenScopedElement(builder, 200, "div", "card-body");
        OpenScopedElement(builder, 203, "div", "row");
        OpenScopedElement(builder, 206, "div", "col");
        OpenScopedElement(builder, 209, "div", "row");
        OpenScopedElement(builder, 212, "div", "col");
        OpenScopedElement(builder, 215, "div", "container iframe-container ratio ratio-16x9");

        builder.OpenComponent<SourcelessIFrame>(218);
        builder.AddAttribute(219, "scrolling", "yes");
        builder.AddAttribute(220, "allowfullscreen", true);
        builder.AddAttribute(221, "Id", IFrameId);
        // This is a delegate, so the URL is read for whatever page is current when the iframe asks
        // for it. First throws if the page has no content item for the role; the role match
        // ignores case.
        builder.AddAttribute(222, "GetContentUrl", new Func<string>(() => this.CurrentPage.ContentItems.First(x => x.Role.Equals(this.Role, StringComparison.CurrentCultureIgnoreCase)).Url));
        builder.CloseComponent();

        CloseElements(builder, 6);
    }
    /// <summary>
    /// Renders the navigation buttons and the 'mark as done' button.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        // For courses without progression, pageCompleted is always false and the Mark as Done
        // column is not rendered.
        bool progressible = this.Course.IsProgressible();
        bool pageCompleted = progressible && this.Progress.PageCompleted(this.CurrentPage.Title);

        OpenScopedElement(builder, 300, "div", "card-footer course-page-footer border-0 bg-transparent");
        OpenScopedElement(builder, 303, "div", "row mt-2");
        OpenScopedElement(builder, 306, "div", "col text-start");

        builder.OpenElement(309, "button");
        builder.AddAttribute(310, "class", "btn btn-main course-page-btns");
        builder.AddAttribute(311, "disabled", this.CurrentPageIndex == 0);
        // The button is disabled on the first page, so the index never goes below zero from here.
        builder.AddAttribute(312, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.CurrentPageIndex--));
        builder.AddAttribute(313, "id", "prev");
        builder.AddAttribute(314, CssScope);
        builder.AddContent(315, "Previous");
        builder.CloseElement();
        // The second close ends the "col text-start" div that wraps the Previous button.
        builder.CloseElement();

        if (progressible)
        {
            OpenScopedElement(builder, 316, "div", "col text-center");

            builder.OpenElement(319, "button");
            builder.AddAttribute(320, "class", "btn course-page-btns " + (pageCompleted ? "btn-main" : "mark-as-done-btn"));
            builder.AddAttribute(321, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await this.MarkPageDoneAsync(this.CurrentPage.Title)));
            builder.AddAttribute(322, "disabled", pageCompleted);
            builder.AddAttribute(323, CssScope);
            builder.AddContent(324, pageCompleted ? "Done" : "Mark as Done");
            builder.CloseElement();
            builder.CloseElement();
        }

        OpenScopedElement(builder, 325, "div", "col text-end");

        // On a progressible course the learner cannot move forward until the page is marked done.
        // Until then Next or Finish is rendered disabled, with a tooltip that explains why.
        if (progressible && !pageCompleted)
        {
            builder.OpenComponent<IneqeBootstrapTooltip>(328);
            builder.AddAttribute(329, "Id", "markAsDone-tooltip");
            builder.AddAttribute(330, "WrapperClasses", "d-inline");
            builder.AddAttribute(331, "Placement", TooltipPlacement.Top);
            builder.AddAttribute(332, "Text", this.LastPage ? "You must click ‘Mark as Done’ to finish the course" : "You must click ‘Mark as Done’ to view the next page");
            builder.AddAttribute(333, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenElement(334, "button");
                tooltipBuilder.AddAttribute(335, "class", "btn btn-main course-page-btns");
                tooltipBuilder.AddAttribute(336, "disabled");
                tooltipBuilder.AddAttribute(337, "id", "next");
                tooltipBuilder.AddAttribute(338, CssScope);
                tooltipBuilder.AddContent(339, this.LastPage ? "Finish" : "Next");
                tooltipBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(340, "button");
            builder.AddAttribute(341, "class", "btn btn-main course-page-btns");
            builder.AddAttribute(342, "id", "next");
            builder.AddAttribute(343, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.HandleNextButtonClickedAsync));
            // Without progression there is nothing to finish, so on the last page Next is shown
            // but disabled.
            builder.AddAttribute(344, "disabled", this.LastPage && !progressible);
            builder.AddAttribute(345, CssScope);
            builder.AddContent(346, this.LastPage && progressible ? "Finish" : "Next");
            builder.CloseElement();
        }

        // This closes the "col text-end" div, the "row mt-2" div and the card footer.
        CloseElements(builder, 3);
    }
    /// <summary>
    /// Opens an element with the specified CSS class, scoped to the page's stylesheet.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    /// <param name="sequence">The first of the three sequence numbers utilised.</param>
    /// <param name="elementName">The name of the element.</param>
    /// <param name="cssClass">The CSS class of the element.</param>
    private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass)
    {
        builder.OpenElement(sequence, elementName);
        builder.AddAttribute(sequence + 1, "class", cssClass);
        // The attribute is added by name alone, so it renders with no value. It ties the element
        // to the page's scoped stylesheet.
        builder.AddAttribute(sequence + 2, CssScope);
    }
    /// <summary>
    /// Closes the specified number of open elements.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    /// <param name="count">The number of elements to close.</param>
    private static void CloseElements(RenderTreeBuilder builder, int count)
    {
        for (int i = 0; i < count; i++)
        {
            builder.CloseElement();
        }
    }
    #endregion

    /// <summary>
    /// Initialises the page's content.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="NullEmptyWhiteSpaceException"></exception>
    protected async Task InitializeViewAsync()
    {
        // Only CourseCode is checked here. An unknown ModuleCode leaves Module null and fails the
        // check in FetchCourseDataAsync.
        if (string.IsNullOrWhiteSpace(this.CourseCode))
        {
            throw new NullEmptyWhiteSpaceException(nameof(this.CourseCode));
        }

        // The version must be known before fetching, because both the course and the progress
        // calls are made for it.
        this.ABLEVersion = await this.AuthService.GetABLEVersionAsync();

        await FetchCourseDataAsync();
        await FetchProgressDataAsync();
    }
    /// <summary>
    /// Fetches course data from the API.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    private async Task FetchCourseDataAsync()
    {
        string organisationParentCode = await this.AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);

        if (string.IsNullOrWhiteSpace(organisationParentCode))
        {
            throw new InvalidOperationException("User's organisation could not be determined.");
        }

        UserOrganisationListItem organisation = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
        // The role must be set before the pages are filtered by it, and before progress is
        // requested for it.
        this.Role = organisation.Role.Name;

        this.Course = await this.CourseService.GetCourseAsync(this.CourseCode, this.ABLEVersion);
        this.Module = this.Course?.Modules?.FirstOrDefault(x => x.Code == this.ModuleCode);
        this.Pages = this.Module?.GetPagesForRole(this.Role).ToList();

        if (this.Module != null)
        {
            this.HasQuiz = this.Module.HasTestAvailable(CourseTestType.Confidence, this.Role);
            this.HasTest = this.Module.HasTestAvailable(CourseTestType.Digital, this.Role);
        }

        // CurrentPageIndex is still 0 at this point, so a non-null CurrentPage means the role has
        // at least one page. The course must also belong to the user's parent organisation and
        // must not be a story course.
        if (this.Course == null || this.Course.OwnerCode != organisationParentCode || this.Course.Story ||
            this.Module == null || this.Pages == null || this.CurrentPage == null)
        {
            throw new InvalidOperationException("Course data could not be found or is invalid.");
        }
    }
    /// <summary>
    /// Fetches the progress data of the user.
    /// </summary>
    /// <returns></returns>
    private async Task FetchProgressDataAsync()
    {
        if (this.Course.IsProgressible())
        {
            IEnumerable<CourseProgress> userProgress = await this.CourseService.GetCourseProgressAsync(this.ABLEVersion, this.Course.GroupKey, this.Course.Code, this.Role);
            // Only the first entry is used at each level of the nested progress lists. A missing
            // level leaves Progress null.
            this.Progress = userProgress?.FirstOrDefault()?.Progress?.FirstOrDefault()?.Progress?.FirstOrDefault();
        }

        if (this.Progress == null)
        {
            // This fallback means Progress is never null after initialisation, even for courses
            // that don't track progression.
            this.Progress = new()
            {
                ModuleCode = this.Module.Code,
                Role = this.Role,
                CompletedPages = new List<string>()
            };
        }

        // The learner resumes on the last completed page, not the page after it. Titles are
        // matched ignoring case and redundant spacing, so a stored title "Page  One" still finds
        // "page one". If no page matches, the view opens on the first page.
        if (this.Progress.CompletedPages.IsNotNullAndHasAny())
        {
            CoursePage foundPage = this.Pages.FirstOrDefault(x => x.Title.RemoveRedundantSpacing().Equals(this.Progress.CompletedPages[^1].RemoveRedundantSpacing(), StringComparison.OrdinalIgnoreCase));
            int completedIndex = this.Pages.IndexOf(foundPage);
            this.CurrentPageIndex = completedIndex == -1 ? 0 : completedIndex;
        }
    }
    /// <summary>
    /// Marks the provided page as 'done'.
    /// </summary>
    /// <param name="pageTitle">The title of the page.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    private async Task MarkPageDoneAsync(string pageTitle)
    {
        if (!this.Course.IsProgressible())
        {
            throw new InvalidOperationException("Page could not be marked as done; the course does not track progression.");
        }

        await LoaderService.ShowLoader();

        // Append builds a new sequence, so the submission carries the full list including the new
        // title while the local list stays unchanged.
        CourseProgressSubmissionDto courseProgressSubmissionDto = new()
        {
            Role = this.Role,
            CourseCode = this.Course.Code,
            ModuleCode = this.Module.Code,
            CourseGroup = this.Course.GroupKey,
            CompletedPages = this.Progress.CompletedPages.Append(pageTitle).ToList()
        };

        try
        {
            await this.CourseService.ProgressCourseAsync(courseProgressSubmissionDto, this.ABLEVersion);
            // The page is recorded locally only after the server accepts it. After an HTTP error
            // it stays not done, and the button stays available to retry.
            this.Progress.CompletedPages.Add(pageTitle);
        }
        catch (HttpResponseException error)
        {
            ModalHelperService.ShowError(error);
        }

        // The loader is hidden on both the success path and the handled-error path.
        await LoaderService.HideLoader();
    }
    /// <summary>
    /// Handles the 'next' button being clicked.
    /// </summary>
    /// <returns></returns>
    private async Task HandleNextButtonClickedAsync()
    {
        if (this.LastPage)
        {
            // Without progression the button is already disabled on the last page, so this return
            // only guards direct calls.
            if (!this.Course.IsProgressible())
            {
                return;
            }

            MultiButtonModalButton myCoursesButton = new()
            {
                Styling = "btn-main w-100",
                Text = "My Courses"
            };
            MultiButtonModalButton quickQuizButton = new()
            {
                Styling = "btn-main w-100",
                Text = "Take a Quick Quiz"
            };
            MultiButtonModalButton digitalTestButton = new()
            {
                Styling = "btn-main w-100",
                Text = "Take a Digital Test"
            };
            MultiButtonModalParameters confirmation = new();
            string header = "";

            // The four branches cover every combination of HasQuiz and HasTest, so the message,
            // buttons and header are always set.
            if (this.HasQuiz && this.HasTest)
            {
                confirmation.Message = "You're now ready to test your knowledge with a Quick Quiz or earn your digital certificate by passing a Digital Test.";
                confirmation.Buttons = new MultiButtonModalButton[]
                {
                    quickQuizButton, digitalTestButton
                };
                header = "Congratulations!";
            }
            else if (this.HasQuiz && !this.HasTest)
            {
                confirmation.Message = "You're now ready to test your knowledge with a Quick Quiz.";
                confirmation.Buttons = new MultiButtonModalButton[]
                {
                    quickQuizButton
                };
                header = "Congratulations!";
            }
            else if (!this.HasQuiz && this.HasTest)
            {
                confirmation.Message = "You're now ready to take the Digital Test. Pass the test to earn your digital certificate.";
                confirmation.Buttons = new MultiButtonModalButton[]
                {
                    digitalTestButton
                };
                header = "Congratulations!";
            }
            else if (!this.HasQuiz && !this.HasTest)
            {
                confirmation.Message = "Head back to the 'My Courses' page when you're ready to move forward.";
                confirmation.Buttons = new MultiButtonModalButton[]
                {
                    myCoursesButton
                };
                header = "Success!";
            }

            var result = await ModalHelperService.ShowMultiButtonModalAsync(confirmation, header);

            if (result.Confirmed)
            {
                var navigationUrl = "";

                // The chosen button is identified by reference, so these must be the same
                // instances placed in the modal's Buttons.
                if (result.Data == digitalTestButton)
                {
                    navigationUrl = DigitalTest.DigitalTest.GetUrl(this.Course, true, this.ModuleCode);
                }

                if (result.Data == quickQuizButton)
                {
                    navigationUrl = QuickQuiz.QuickQuiz.GetUrl(this.Course, this.ModuleCode);
                }

                if (result.Data == myCoursesButton)
                {
                    navigationUrl = MyCourses.MyCourses.GetUrl();
                }

                NavigationManager.NavigateTo(navigationUrl);
            }
        }
        else
        {
            this.CurrentPageIndex++;
        }
    }

    #region Helper Methods
    /// <summary>
    /// Returns the URL for this page, utilising the specified values.
    /// </summary>
    /// <param name="course">The course.</param>
    /// <param name="moduleCode">The module's code.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static string GetUrl(Course course, string? moduleCode = null)
    {
        if (string.IsNullOrWhiteSpace(moduleCode))
        {
            // With no module code given, the first module is used. First throws if the course has
            // no modules.
            moduleCode = course.Modules.First().Code;
        }
        else if (!course.Modules.Any(x => x.Code == moduleCode))
        {
            // A module code that was given must exist in the course. It is compared exactly,
            // unlike the role comparison elsewhere, which ignores case.
            throw new ArgumentException("A module with the specified code does not exist.", nameof(moduleCode));
        }

        return GetUrl(course.Code, moduleCode);
    }
    /// <summary>
    /// Returns the URL for this page, utilising the specified values.
    /// </summary>
    /// <param name="courseCode">The course code.</param>
    /// <param name="moduleCode">The module's code.</param>
    /// <returns></returns>
    /// <exception cref="NullEmptyWhiteSpaceException"></exception>
    public static string GetUrl(string courseCode, string moduleCode)
    {
        if (string.IsNullOrWhiteSpace(courseCode))
        {
            throw new NullEmptyWhiteSpaceException(nameof(courseCode));
        }
        if (string.IsNullOrWhiteSpace(moduleCode))
        {
            throw new NullEmptyWhiteSpaceException(nameof(moduleCode));
        }

        return $"/courses/{courseCode}/{moduleCode}/content";
    }
    #endregion
}
