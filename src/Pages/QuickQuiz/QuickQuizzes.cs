/*
 * Builds the data for the Quick Quizzes page: the courses that offer confidence tests for the
 * user's role, the page's carousel items and, when a group key comes in the query string, that
 * group's name. InitializeViewAsync first reads the version, organisation and role, then runs the
 * three fetches at once. Each fetch writes its own field, and the rendering half of this partial
 * class reads those fields. A group key narrows both courses and carousels and replaces the
 * heading.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages.QuickQuiz.Components;
using ABLEWeb.Services;
using ABLEWeb.Shared.Components;
using MShortt.NET.Helpers;
using MShortt.NET.Helpers.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ABLEWeb.Pages.QuickQuiz
{
    [Route("/quickquizzes")]
    public partial class QuickQuizzes : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ILayoutService LayoutService { get; set; }

        [Inject]
        private IOrganisationService OrganisationService { get; set; }

        [Inject]
        private ICourseService CourseService { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }

        /// <summary>
        /// Stays null without a group key, so the heading falls back to the page title.
        /// </summary>
        private string GroupName;

        /// <summary>
        /// Shared by the query binding on GroupKey and by GetUrl, so links built by GetUrl bind
        /// back to GroupKey.
        /// </summary>
        private const string GroupQueryParameterName = "group";

        [Parameter]
        [SupplyParameterFromQuery(Name = GroupQueryParameterName)]
        public string GroupKey { get; set; }

        private Role Role;

        private string OrganisationCode;

        private IEnumerable<Course> Items;

        private IEnumerable<CarouselItem> CarouselData;

        private ABLEVersion ABLEVersion;

        protected async Task InitializeViewAsync()
        {
            ABLEVersion = await AuthService.GetABLEVersionAsync();

            var organisation = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            OrganisationCode = organisation.OrganisationCode;
            Role = organisation.Role;

            // OrganisationCode and Role must already be set here, because all three fetches read
            // them.
            var taskFetchCourses = FetchCoursesAsync();
            var taskFetchCarousel = FetchCarouselAsync();
            var taskGetGroupName = FetchGroupNameAsync();
            // The fetches run concurrently; if the group key is unknown, the exception from
            // FetchGroupNameAsync surfaces here once all three have finished.
            await Task.WhenAll(taskFetchCourses, taskFetchCarousel, taskGetGroupName);
        }

        /// <summary>
        /// Does nothing without a group key. An unknown key throws; the key matches ignoring case,
        /// as when filtering courses.
        /// </summary>
        private async Task FetchGroupNameAsync()
        {
            if (GroupKeyProvided())
            {
                var courseGroups = await CourseService.GetCourseGroupsAsync(OrganisationCode, ABLEVersion);
                var courseGroup = courseGroups.FirstOrDefault(x => x.GroupKey.Equals(GroupKey, StringComparison.OrdinalIgnoreCase));

                if (courseGroup == null)
                {
                    throw new InvalidOperationException("The specified group could not be found.");
                }

                GroupName = courseGroup.Name;
            }
        }

        private async Task FetchCoursesAsync()
        {
            // If courses is null, Items stays null and the page shows its empty message.
            var courses = await CourseService.GetCoursesAsync(OrganisationCode, ABLEVersion);

            // Get Quick Quizzes only included in "confidence" tests.
            Items = courses?.Where(x => x.HasTestsAvailable(CourseTestType.Confidence, Role.Name)).OrderBy(x => x.Name);

            if (GroupKeyProvided())
            {
                // Limit items to just the selected group.
                Items = Items?.Where(x => x.GroupKey.Equals(GroupKey, StringComparison.OrdinalIgnoreCase));
            }
        }

        private async Task FetchCarouselAsync()
        {
            var data = await LayoutService.GetCarouselGroupAsync(OrganisationCode, "QuickQuizzes", this.Role.Id, ABLEVersion);

            // Matching is by suffix and ignores case, so a key "abc" keeps a carousel whose Id is
            // "groupABC".
            if (GroupKeyProvided())
            {
                // Limit carousels to those representing the selected group.
                data = data.Where(x => x.Id.EndsWith(GroupKey, StringComparison.OrdinalIgnoreCase));
            }

            // Flattens the items of every remaining carousel into one list; for example, two
            // carousels of 3 and 2 items give 5 items.
            CarouselData = data.SelectMany(x => x.Items).ToList();
        }

        /// <summary>
        /// A key made only of whitespace counts as no key.
        /// </summary>
        private bool GroupKeyProvided() => !string.IsNullOrWhiteSpace(GroupKey);

        /// <summary>
        /// Gets the page title.
        /// </summary>
        public static string GetTitle() => "Quick Quizzes";

        /// <summary>
        /// With "science" this returns "/quickquizzes?group=science"; with null, empty or
        /// whitespace it returns "/quickquizzes".
        /// </summary>
        public static string GetUrl(string courseGroup = null)
        {
            string url = "/quickquizzes";

            if (!string.IsNullOrWhiteSpace(courseGroup))
            {
                return $"{url}?{GroupQueryParameterName}={courseGroup}";
            }

            return url;
        }
    }
}
