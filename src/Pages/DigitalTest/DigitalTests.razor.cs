/*
 * Lists the courses that have digital tests for the user's role, together with a carousel,
 * optionally narrowed to one course group named by the group query key. Initialization first loads
 * the version, organisation code and active role in parallel. It then fetches courses, carousel
 * items and the group name in parallel, and all three read those fields. Courses are split into
 * AllItems and LockedItems, and a progressible course stays locked until its first module is
 * completed. Clicks on course cards and on carousel digital-test items go through
 * HandleCourseClickAsync, which either shows a locked modal or navigates to the test page.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages.DigitalTest.Components.DigitalTestCourseCard;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages.DigitalTest;

[Route("/digitaltests")]
public class DigitalTests : ComponentBase
{
    /// <summary>
    /// Set only when a group key is given and a matching group is found, and it then replaces the
    /// default heading.
    /// </summary>
    private string? GroupName;
    private const string GroupQueryParameterName = "group";

    private string? OrganisationCode;
    private Role? Role;
    private IEnumerable<Course>? AllItems;
    private IEnumerable<Course>? LockedItems;
    private IEnumerable<CarouselItem>? CarouselData;
    /// <summary>
    /// Built once in the constructor and handed to the Carousel. Only the DigitalTest item type
    /// gets a handler here.
    /// </summary>
    private readonly IDictionary<CarouselItemType, EventCallback<CarouselItem>> CarouselInteractionIntercepts;
    private ABLEVersion ABLEVersion;

    [Parameter]
    [SupplyParameterFromQuery(Name = GroupQueryParameterName)]
    public string? GroupKey { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    [Inject]
    private ILayoutService LayoutService { get; set; } = default!;
    [Inject]
    private IModalHelperService ModalHelperService { get; set; } = default!;
    [Inject]
    private IOrganisationService OrganisationService { get; set; } = default!;
    [Inject]
    private ICourseService CourseService { get; set; } = default!;
    [Inject]
    private IAuthService AuthService { get; set; } = default!;

    public DigitalTests()
    {
        CarouselInteractionIntercepts = new Dictionary<CarouselItemType, EventCallback<CarouselItem>>
        {
            { CarouselItemType.DigitalTest, EventCallback.Factory.Create<CarouselItem>(this, async item =>
            {
                // A course that is not in AllItems, for example one filtered out by group or lacking
                // digital tests, has no lock here: its test opens as the carousel opens it.
                var course = AllItems!.FirstOrDefault(x => x.Code == item.Metadata.CourseCode);

                if (course is null)
                {
                    // Opens the carousel item's own course and module with retake off. GetUrl
                    // throws if either code is blank.
                    NavigationManager.NavigateTo(DigitalTest.GetUrl(item.Metadata.CourseCode, false, item.Metadata.ModuleCode));
                    return;
                }

                await HandleCourseClickAsync(course);
            }) }
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddAttribute(1, "Heading", string.IsNullOrWhiteSpace(GroupName) ? GetTitle() : GroupName);
        builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
        builder.AddAttribute(3, "NavEnabled", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            // The carousel is left out when it has no items, including before initialization sets
            // CarouselData.
            if (CarouselData is not null && CarouselData.Any())
            {
                content.OpenComponent<Carousel>(5);
                content.AddAttribute(6, "Data", CarouselData);
                content.AddAttribute(7, "InteractionIntercepts", CarouselInteractionIntercepts);
                content.CloseComponent();
            }

            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "row");
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "col");
            content.OpenElement(12, "div");
            content.AddAttribute(13, "class", "row mt-3");
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "col");
            content.OpenElement(16, "div");
            content.AddAttribute(17, "class", "card");
            content.AddMarkupContent(18, "<div class=\"card-title bg-transparent\"><div class=\"row\"><div class=\"col\"><h5 class=\"navText\">All Digital Tests</h5></div></div></div>\n                        ");
            content.OpenElement(19, "div");
            content.AddAttribute(20, "class", "card-body");

            // Four cards per row, so 10 courses give rows of 4, 4 and 2. A null AllItems before
            // initialization, or an empty one, shows the "No tests" message.
            var rows = AllItems?.Chunk(4);

            if (rows.IsNullOrEmpty())
            {
                content.AddMarkupContent(21, "<h5 class=\"ml-2\">No tests could be found.</h5>");
            }
            else
            {
                foreach (var row in rows!)
                {
                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "row");
                    content.OpenElement(24, "div");
                    content.AddAttribute(25, "class", "col");
                    content.OpenElement(26, "div");
                    content.AddAttribute(27, "class", "row mb-3");

                    foreach (var course in row)
                    {
                        content.OpenComponent<DigitalTestCourseCard>(28);
                        content.AddAttribute(29, "Name", course.Name);
                        content.AddAttribute(30, "Locked", CourseLocked(course));
                        content.AddAttribute(31, "BackgroundImage", course.BackgroundImage);
                        content.AddAttribute(32, "Color", course.Color);
                        content.AddAttribute(33, "OnClick", EventCallback.Factory.Create(this, async () => await HandleCourseClickAsync(course)));
                        content.CloseComponent();
                    }

                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }
            }

            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected async Task InitializeViewAsync()
    {
        // These three calls do not depend on each other, so they run together, and their results
        // feed the second stage.
        var ableVersionTask = AuthService.GetABLEVersionAsync();
        var organisationCodeTask = AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
        var activeRoleTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();
        await Task.WhenAll(ableVersionTask, organisationCodeTask, activeRoleTask);

        ABLEVersion = ableVersionTask.Result;
        OrganisationCode = organisationCodeTask.Result;
        Role = activeRoleTask.Result.Role;

        // All three fetches read OrganisationCode, ABLEVersion and Role, so they can only start
        // after the first WhenAll has assigned them.
        var coursesTask = FetchCoursesAsync();
        var carouselTask = FetchCarouselAsync();
        var groupNameTask = FetchGroupNameAsync();
        await Task.WhenAll(coursesTask, carouselTask, groupNameTask);
    }

    private async Task FetchGroupNameAsync()
    {
        if (GroupKeyProvided())
        {
            var groups = await CourseService.GetCourseGroupsAsync(OrganisationCode, ABLEVersion);
            // The group key is matched ignoring case, as when filtering courses.
            var group = groups.FirstOrDefault(x => x.GroupKey.Equals(GroupKey, StringComparison.OrdinalIgnoreCase));

            if (group is null)
            {
                // An unknown group key makes initialization throw rather than showing an empty
                // list.
                throw new InvalidOperationException("The specified group could not be found.");
            }
            else
            {
                GroupName = group.Name;
            }
        }
    }

    private async Task FetchCoursesAsync()
    {
        var allCourses = new List<Course>();
        var lockedCourses = new List<Course>();

        // Courses are ordered by name and then kept only if they offer digital tests for the
        // role's name, so the card order is alphabetical.
        var courses = (await CourseService.GetCoursesAsync(OrganisationCode, ABLEVersion))?
            .OrderBy(x => x.Name)
            .Where(x => x.HasTestsAvailable(CourseTestType.Digital, Role!.Name));

        if (GroupKeyProvided())
        {
            // Group keys are compared ignoring case, as in FetchGroupNameAsync.
            courses = courses!.Where(x => x.GroupKey.Equals(GroupKey, StringComparison.OrdinalIgnoreCase));
        }

        if (courses!.Any())
        {
            // Progress is requested only when at least one course remains. The nested progress
            // lists are flattened so they can be searched by course code.
            var courseProgress = (await CourseService.GetCourseProgressAsync(ABLEVersion, GroupKey, null, Role!.Name)).SelectMany(x => x.Progress);

            foreach (var course in courses)
            {
                var firstModule = course.Modules.FirstOrDefault();

                // A course with no modules is dropped from both lists, because the Course overload
                // of GetUrl needs a first module.
                if (firstModule is not null)
                {
                    allCourses.Add(course);

                    var courseProgressItem = courseProgress.FirstOrDefault(x => x.CourseCode == course.Code);

                    // Non-progressible courses are never locked. A progressible course is locked
                    // when it has no progress entry or its first module is not completed for the
                    // role, so a course whose progress shows only a later module done stays
                    // locked.
                    if(course.IsProgressible())
                    {
                        if (courseProgressItem is null || !courseProgressItem.Completed(firstModule.Code, Role.Name))
                        {
                            lockedCourses.Add(course);
                        }
                    }
                }
            }
        }

        // Both lists come from the same loop, so LockedItems holds the same instances that
        // AllItems holds and is always a subset of it.
        AllItems = allCourses;
        LockedItems = lockedCourses;
    }

    private async Task FetchCarouselAsync()
    {
        var carouselData = await LayoutService.GetCarouselGroupAsync(OrganisationCode, "DigitalTests", Role!.Id, ABLEVersion);

        if (GroupKeyProvided())
        {
            // A carousel group is kept when its Id ends with the group key, ignoring case, so the
            // key "abc" keeps a group whose Id ends in "ABC".
            carouselData = carouselData.Where(x => x.Id.EndsWith(GroupKey!, StringComparison.OrdinalIgnoreCase));
        }

        // ToList runs the query once, so the Any check in the render and the Carousel both read
        // the same list.
        CarouselData = carouselData.SelectMany(x => x.Items).ToList();
    }

    private async Task HandleCourseClickAsync(Course course)
    {
        // A locked course shows the modal and does not navigate.
        if (CourseLocked(course))
        {
            await ModalHelperService.ShowDigitalTestLockedModalAsync(course);
            return;
        }

        // Opens the course's first module as a normal attempt, not a retake.
        var navigationUrl = DigitalTest.GetUrl(course, false);

        NavigationManager.NavigateTo(navigationUrl);
    }

    private bool CourseLocked(Course course)
    {
        // Cards and the carousel handler both pass objects taken from AllItems, which are the
        // instances added to LockedItems.
        return LockedItems!.Contains(course);
    }

    private bool GroupKeyProvided()
    {
        return !string.IsNullOrWhiteSpace(GroupKey);
    }

    public static string GetTitle()
    {
        return "Digital Tests";
    }

    /// <summary>
    /// For example, GetUrl("abc") returns "/digitaltests?group=abc", while a null or blank group
    /// returns "/digitaltests".
    /// </summary>
    public static string GetUrl(string? courseGroup = null)
    {
        var url = "/digitaltests";

        if (!string.IsNullOrWhiteSpace(courseGroup))
        {
            url = $"{url}?{GroupQueryParameterName}={courseGroup}";
        }

        return url;
    }
}
