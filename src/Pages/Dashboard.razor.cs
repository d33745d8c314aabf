/*
 * Renders the /home dashboard inside a PageTemplate, handing it InitializeViewAsync as its
 * initialization callback and BuildContent as its child content. Initialization loads the version
 * and the current organisation profile first, then the course list. Only after that does it start
 * the carousel, course progress and test result loads in parallel, because those use Profile,
 * ABLEVersion and, for progress, Courses. BuildContent reads the fields these loads fill and
 * renders three parts: an optional carousel, a card of up to four course tiles taken from recent
 * progress or else from the newest courses, and a card of up to four latest test results or an
 * empty-state component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABLEWeb.Models;
using ABLEWeb.Pages.Certificates;
using ABLEWeb.Pages.MyCourses.Components;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Extensions;
using ABLEWeb.Common.Enums;

namespace ABLEWeb.Pages
{
    [Route("/home")]
    public class Dashboard : ComponentBase
    {
        [Inject]
        private ILayoutService LayoutService { get; set; }

        [Inject]
        private IOrganisationService OrganisationService { get; set; }

        [Inject]
        private ICourseService CourseService { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// These fields start null and are filled by the Pull methods during initialization; each
        /// stays null until its own load completes.
        /// </summary>
        private ABLEVersion ABLEVersion;
        private UserOrganisationListItem Profile;
        private IEnumerable<CourseProgressItem> LatestProgress;
        /// <summary>
        /// Maps a course code to the completion percentage of the progress item kept for that
        /// course, and is only written by PullLatestCourseProgressionAsync.
        /// </summary>
        private IDictionary<string, int> LatestProgressCompletionPercentages;
        private IEnumerable<Course> Courses;
        private IEnumerable<DigitalTestResult> LatestTestResults;
        private CarouselData CarouselData;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor can match frames between renders;
            // BuildContent continues the numbering from 4.
            builder.OpenComponent<PageTemplate>(0);
            builder.AddAttribute(1, "Heading", "Home");
            // The callback is created with this component as receiver, so once PageTemplate
            // invokes it and it completes, ComponentBase re-renders this component with the loaded
            // fields.
            builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            // The carousel is emitted only when data was returned and it has at least one item.
            if (CarouselData is not null && CarouselData.Items.IsNotNullAndHasAny())
            {
                builder.OpenComponent<Carousel>(4);
                builder.AddAttribute(5, "Data", CarouselData.Items);
                builder.CloseComponent();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col");

            // Computed once so the heading text and the tile loop below agree on whether tiles
            // come from progress or from courses.
            var hasLatestProgress = LatestProgress.IsNotNullAndHasAny();

            if (hasLatestProgress || Courses.IsNotNullAndHasAny())
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "row mb-4");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "col");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card-body");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "row");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col");
                builder.OpenElement(22, "h4");
                builder.AddAttribute(23, "class", "navText mb-4");
                builder.AddContent(24, hasLatestProgress ? "Recently Viewed Courses" : "Latest Courses");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n                                        ");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "col");
                builder.OpenElement(28, "small");
                builder.OpenElement(29, "a");
                builder.AddAttribute(30, "class", "float-end btn-link text-main");
                builder.AddAttribute(31, "href", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.Course));
                builder.AddMarkupContent(32, "\n                                                    View all Courses\n                                                    <i class=\"fa fa-chevron-right ms-1\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(33, "\n\n                                    ");
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "row");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "col");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "row h-50");

                // Renders at most four tiles. If any progress exists, tile i is the i-th progress
                // item with its course looked up by code; otherwise tile i is simply the i-th
                // course. Running past the end of either sequence throws from ElementAt and ends
                // the loop, so with two progress items tiles 0 and 1 render and index 2 breaks out
                // with two tiles and no fallback to plain courses.
                for (var index = 0; index < 4; index++)
                {
                    try
                    {
                        // Null only when there is no progress at all; with progress present, an
                        // index beyond its count throws instead of yielding null.
                        var progressItem = LatestProgress.Any() ? LatestProgress.ElementAt(index) : null;
                        // Plain course tiles show 0 completion; a progress tile reads the
                        // percentage stored under its course code when the progress was pulled.
                        var completion = progressItem is null ? 0 : LatestProgressCompletionPercentages[progressItem.CourseCode];
                        // First is safe for progress items because
                        // PullLatestCourseProgressionAsync only kept items whose course code
                        // matched an entry in Courses.
                        var course = progressItem is null
                            ? Courses.ElementAt(index)
                            : Courses.First(x => x.Code == progressItem.CourseCode);

                        builder.OpenComponent<CoursesCard>(40);
                        builder.AddAttribute(41, "Course", course);
                        builder.AddAttribute(42, "Progress", completion);
                        // course is declared inside the loop body, so each tile's click lambda
                        // captures its own course rather than the last one.
                        builder.AddAttribute(43, "OnClick", EventCallback.Factory.Create(this, () => NavigationManager.NavigateTo(CourseContent.GetUrl(course, null))));
                        builder.CloseComponent();
                    }
                    catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
                    {
                        // Treats running out of items as the normal end of the list, not as an
                        // error.
                        break;
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "row");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "card");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "card-body");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "row");
            // The heading of the test results card is static markup and does not change with the
            // data.
            builder.AddMarkupContent(54, "<div class=\"col\"><h4 class=\"navText mb-4\">Latest Test Results</h4></div>\n                                ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "col");
            builder.OpenElement(57, "small");
            builder.OpenElement(58, "a");
            builder.AddAttribute(59, "class", "float-end btn-link text-main");
            builder.AddAttribute(60, "href", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.DigitalTest));
            builder.AddMarkupContent(61, "\n                                            View all Tests\n                                            <i class=\"fa fa-chevron-right ms-1\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n                           ");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "row");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "col");

            // Covers both a null result from the service and an empty list.
            if (LatestTestResults.IsNullOrEmpty())
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "row");
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "col ms-3 me-3");
                builder.OpenComponent<NoTestResults>(71);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "row");

                // Each result gets its own responsive column; PullLatestTestResultsAsync limits
                // the list to four, newest first.
                foreach (var result in LatestTestResults)
                {
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "col-md-12 col-xl-3 d-flex");
                    builder.OpenComponent<CertificateCard>(76);
                    builder.AddAttribute(77, "Result", result);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters: the course and carousel queries need ABLEVersion and Profile, and the
        /// progress pull filters against Courses, so both are awaited before the parallel loads
        /// start.
        /// </summary>
        private async Task InitializeViewAsync()
        {
            ABLEVersion = await AuthService.GetABLEVersionAsync();
            Profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();

            // Must finish before the parallel loads because PullLatestCourseProgressionAsync
            // matches progress items against Courses.
            await PullCoursesAsync();

            var carouselTask = PullCarouselAsync();
            var latestProgressTask = PullLatestCourseProgressionAsync();
            var latestTestResultsTask = PullLatestTestResultsAsync();

            // The three loads each write a different field, so running them together does not race
            // on shared state.
            await Task.WhenAll(carouselTask, latestProgressTask, latestTestResultsTask);
        }

        private async Task PullCoursesAsync()
        {
            // The domain parent organisation code from the auth claims selects which courses are
            // fetched.
            var domain = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            // A null response leaves Courses null through the null-conditional. Otherwise only
            // courses with content for the current role name are kept, ordered by most recently
            // updated. The query is deferred, so the filter and sort run again each time Courses
            // is enumerated, including every ElementAt and First in BuildContent.
            Courses = (await CourseService.GetCoursesAsync(domain, ABLEVersion))?
                .Where(x => x.HasContentAvailable(Profile.Role.Name))
                .OrderByDescending(x => x.UpdatedTime);
        }

        private async Task PullLatestCourseProgressionAsync()
        {
            // Without courses no progress can be matched, so LatestProgress is set to an empty
            // sequence rather than left null.
            if (Courses.IsNotNullAndHasAny())
            {
                var latestProgress = new List<CourseProgressItem>();
                LatestProgressCompletionPercentages = new Dictionary<string, int>();

                // Flattens the Progress lists of every returned entry into one sequence; a null
                // response becomes an empty sequence.
                var progress = (await CourseService.GetCourseProgressAsync(ABLEVersion))
                    ?.SelectMany(x => x.Progress) ?? Enumerable.Empty<CourseProgressItem>();

                foreach (var item in progress)
                {
                    // A progress item is kept only when its course is in the role-filtered list
                    // and is progressible, which is what lets BuildContent later find its course
                    // with First.
                    var course = Courses.FirstOrDefault(x => x.Code == item.CourseCode && x.IsProgressible());

                    if (course is not null)
                    {
                        latestProgress.Add(item);

                        // The completion percentage is calculated against the course's first
                        // module and the current role name.
                        var firstModule = course.Modules.First();
                        LatestProgressCompletionPercentages.Add(course.Code, item.GetCompletionPercentage(firstModule, Profile.Role.Name));
                    }
                }

                // Keeps the four most recently read items, newest first, to match the four tiles
                // BuildContent renders.
                LatestProgress = latestProgress.OrderByDescending(x => x.LastRead).Take(4);
            }
            else
            {
                LatestProgress = Enumerable.Empty<CourseProgressItem>();
            }
        }

        private async Task PullLatestTestResultsAsync()
        {
            // A null response leaves LatestTestResults null, and the render then shows
            // NoTestResults. Otherwise the four most recently submitted results are kept, newest
            // first.
            LatestTestResults = (await CourseService.GetDigitalTestResultsAsync(Profile.OrganisationCode, Profile.Role.Name))?.OrderByDescending(x => x.SubmitTime).Take(4);
        }

        private async Task PullCarouselAsync()
        {
            // Requests the carousel for the "Home" page, scoped by organisation code, role id and
            // version.
            CarouselData = await LayoutService.GetCarouselAsync(Profile.OrganisationCode, "Home", Profile.Role.Id, ABLEVersion);
        }
    }
}
