/*
 * Serves a routed Blazor page that reads an action name from the "action" query string and lets
 * the user pick a course category for that action. OnParametersSet parses the action, loads
 * courses and course groups for the user's domain code and version, and keeps only groups holding
 * at least one course that suits the action and the user's role. BuildRenderTree shows those
 * groups, or an error message when Error is set. Action must be set before GetCoursesAsync,
 * GetPageTitle and Navigate run, since all three switch on it. Choosing a group, or having exactly
 * one, goes to the action's own page for that group.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using IneqeComponentLibrary.Loader;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Pages;

[Route("/selectcoursegroup")]
public class CourseGroupSelection : ComponentBase
{
    /// <summary>
    /// Shared by the query binding and GetUrl, so links and the parsed parameter use the same key.
    /// </summary>
    private const string ActionQueryParameterName = "action";

    [Inject]
    private IneqeLoaderService Loader { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IAuthService AuthService { get; set; }

    [Inject]
    private ICourseService CourseService { get; set; }

    [Inject]
    private IOrganisationService OrganisationService { get; set; }

    /// <summary>
    /// For example, GetUrl(ActionType.QuickQuiz) yields "/selectcoursegroup?action=QuickQuiz",
    /// which Enum.TryParse turns back into ActionType.QuickQuiz.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = ActionQueryParameterName)]
    public string ActionQueryParameter { get; set; }

    /// <summary>
    /// Null until a valid action has loaded; it also serves as the check that skips reloading when
    /// parameters are set again with the same action.
    /// </summary>
    private ActionType? Action;
    private IEnumerable<CourseGroup> Groups;
    private string DomainCode;
    private UserOrganisationListItem UserProfile;
    private ABLEVersion ABLEVersion;
    private bool Error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        // GetPageTitle gives an empty heading while Action is still null, such as before the first
        // load or after an unparsable query.
        builder.AddAttribute(1, "Heading", GetPageTitle());
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
        {
            if (Error)
            {
                childBuilder.OpenComponent<ErrorMessage>(3);
                childBuilder.AddAttribute(4, "Large", true);
                childBuilder.CloseComponent();
                return;
            }

            childBuilder.OpenComponent<ItemSelector<CourseGroup>>(5);
            childBuilder.AddAttribute(6, "Items", Groups);
            childBuilder.AddAttribute(7, "ItemsName", "Course Categories");
            childBuilder.AddAttribute(8, "TitleSelector", new Func<CourseGroup, string>(x => x.Name));
            childBuilder.AddAttribute(9, "BackgroundImageSelector", new Func<CourseGroup, string>(x => x.BackgroundImage));
            childBuilder.AddAttribute(10, "IconSelector", new Func<CourseGroup, string>(x => x.Icon));
            // A click pushes a new history entry, unlike the single-group redirect, which replaces
            // it.
            childBuilder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<CourseGroup>(this, x => Navigate(x.GroupKey, false)));
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async void OnParametersSet()
    {
        // A missing or unrecognised action name shows the error view without loading anything.
        if (!Enum.TryParse(ActionQueryParameter, out ActionType parsedQueryParameter))
        {
            Error = true;
            return;
        }

        // A repeat of the current action returns before the loader is shown.
        if (Action != null && Action == parsedQueryParameter)
        {
            // Ignore - the component doesn't need to reload itself. At the moment, the ActionQueryParameter never changes
            return;
        }

        await Loader.ShowLoader();

        // These calls run before the try block, so only failures from the course and group calls
        // below set Error.
        ABLEVersion = await AuthService.GetABLEVersionAsync();
        UserProfile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
        DomainCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);

        try
        {
            // Set before GetCoursesAsync because its filter switches on Action.
            Action = parsedQueryParameter;

            IEnumerable<Course> courses = await GetCoursesAsync();

            IEnumerable<CourseGroup> groups = await CourseService.GetCourseGroupsAsync(DomainCode, ABLEVersion);
            // The filter is lazy and runs again on each enumeration, such as Count, First and
            // rendering. With groups A, B and C and courses only in A and C, Groups yields A and
            // C.
            Groups = groups.Where(x => courses.Any(y => y.GroupKey == x.GroupKey));

            Error = false;

            // With one group, the page navigates straight to it and replaces its own history
            // entry, so Back skips this page.
            if (Groups.Count() == 1)
            {
                string groupKey = Groups.First().GroupKey;
                Navigate(groupKey, true);
            }
            else
            {
                StateHasChanged();
            }
        }
        catch (HttpResponseException)
        {
            Error = true;
            StateHasChanged();
        }

        await Loader.HideLoader();
    }

    /// <summary>
    /// Fetches every course for the domain and version, then keeps those with content or with tests
    /// of the matching type for the user's role. Any other Action value returns the courses
    /// unfiltered.
    /// </summary>
    private async Task<IEnumerable<Course>> GetCoursesAsync()
    {
        IEnumerable<Course> courses = await CourseService.GetCoursesAsync(DomainCode, ABLEVersion);

        switch (Action)
        {
            case ActionType.Course:
                courses = courses.Where(x => x.HasContentAvailable(UserProfile.Role.Name));
                break;
            case ActionType.QuickQuiz:
                courses = courses.Where(x => x.HasTestsAvailable(CourseTestType.Confidence, UserProfile.Role.Name));
                break;
            case ActionType.DigitalTest:
                courses = courses.Where(x => x.HasTestsAvailable(CourseTestType.Digital, UserProfile.Role.Name));
                break;
        }

        return courses;
    }

    private string GetPageTitle()
    {
        return Action switch
        {
            ActionType.Course => MyCourses.MyCourses.GetTitle(),
            ActionType.QuickQuiz => QuickQuiz.QuickQuizzes.GetTitle(),
            ActionType.DigitalTest => DigitalTest.DigitalTests.GetTitle(),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Maps the action to its destination page. A null Action reaches the throwing arm.
    /// </summary>
    private void Navigate(string courseGroup, bool replaceHistoryEntry)
    {
        string url = Action switch
        {
            ActionType.Course => MyCourses.MyCourses.GetUrl(courseGroup),
            ActionType.QuickQuiz => QuickQuiz.QuickQuizzes.GetUrl(courseGroup),
            ActionType.DigitalTest => DigitalTest.DigitalTests.GetUrl(courseGroup),
            _ => throw new InvalidOperationException($"The action \"{Action}\" is currently not supported.")
        };

        NavigationManager.NavigateTo(url, false, replaceHistoryEntry);
    }

    // Can't define inline query strings yet, so here's a utility method instead
    public static string GetUrl(ActionType action) => $"/selectcoursegroup?{ActionQueryParameterName}={action}";

    public enum ActionType
    {
        Course,
        QuickQuiz,
        DigitalTest
    }
}
