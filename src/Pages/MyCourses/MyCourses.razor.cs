/*
 * Loads the data for the my-courses page in two stages: first the user's version, parent
 * organisation code and active role, then, in parallel, the courses with their progress, the
 * carousel items and the course group name. Completion percentages per course are worked out last.
 * An optional "group" query value narrows the courses, progress and carousel groups to one course
 * group. InitializeViewAsync must run before the fetch helpers, since they read the version,
 * organisation code and role it stores. The static helpers give the page title and build links to
 * the page.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using MShortt.NET.Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ABLEWeb.Pages.MyCourses
{
    [Route("/mycourses")]
    public partial class MyCourses
    {
        private string GroupName;
        private const string GroupQueryParameterName = "group";
        private Role Role;
        private string OrganisationCode;
        private IDictionary<string, int> CompletionPercentages;
        private IEnumerable<CourseProgressItem> LatestProgress;
        private IEnumerable<CourseProgressItem> Progress;
        private IEnumerable<Course> Items;
        private IEnumerable<CarouselItem> CarouselData;
        private ABLEVersion ABLEVersion;

        /// <summary>
        /// Bound from the "group" query string value; a blank or whitespace value means no group
        /// filter.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = GroupQueryParameterName)]
        public string GroupKey { get; set; }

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
        /// The three fetches after the first wait all need the version, organisation code and role,
        /// so they cannot start earlier. Completion percentages need both Items and Progress, which
        /// FetchCoursesAsync sets.
        /// </summary>
        protected async Task InitializeViewAsync()
        {
            var ableVersionTask = AuthService.GetABLEVersionAsync();
            var organisationCodeTask = AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            var activeRoleTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();
            await Task.WhenAll(ableVersionTask, organisationCodeTask, activeRoleTask);

            this.ABLEVersion = ableVersionTask.Result;
            this.OrganisationCode = organisationCodeTask.Result;
            this.Role = activeRoleTask.Result.Role;

            var coursesTask = FetchCoursesAsync();
            var carouselTask = FetchCarouselAsync();
            var groupNameTask = FetchGroupNameAsync();
            await Task.WhenAll(coursesTask, carouselTask, groupNameTask);
            CompletionPercentages = Items.CalculateCompletionPercentages(Progress, Role.Name);
        }

        /// <summary>
        /// Cleared first so a name from an earlier group never remains. A key that matches no
        /// group, even case-insensitively, throws and fails the whole initialisation.
        /// </summary>
        private async Task FetchGroupNameAsync()
        {
            GroupName = null;
            if(GroupKeyProvided())
            {
                var courseGroups = await CourseService.GetCourseGroupsAsync(OrganisationCode, ABLEVersion);
                var group = courseGroups.FirstOrDefault(x => x.GroupKey.Equals(GroupKey, StringComparison.OrdinalIgnoreCase));
                if(group is null)
                {
                    throw new InvalidOperationException("The specified group could not be found.");
                }
                GroupName = group.Name;
            }
        }

        private async Task FetchCoursesAsync()
        {
            var allCourses = await CourseService.GetCoursesAsync(OrganisationCode, ABLEVersion);
            // Keeps only courses with content for the active role's name, then narrows them to the
            // requested group.
            Items = allCourses.Where(x => x.HasContentAvailable(Role.Name));
            if(GroupKeyProvided())
            {
                Items = Items.Where(x => x.GroupKey.Equals(GroupKey, StringComparison.OrdinalIgnoreCase));
            }

            var allProgress = await CourseService.GetCourseProgressAsync(ABLEVersion, GroupKey, null, Role.Name);
            // Keeps progress entries only for courses that are still in Items and are
            // progressible.
            Progress = allProgress
                .SelectMany(x => x.Progress)
                .Where(x => Items.Any(y => y.Code == x.CourseCode && y.IsProgressible()));
            // Takes the four entries with the latest LastRead, newest first, or fewer if there is
            // less progress.
            LatestProgress = Progress?.OrderByDescending(x => x.LastRead).Take(4);
        }

        private async Task FetchCarouselAsync()
        {
            var response = await LayoutService.GetCarouselGroupAsync(OrganisationCode, "Courses", Role.Id, ABLEVersion);
            // Filter by CourseGroup
            if (GroupKeyProvided())
            {
                // Matches on the end of the carousel group Id, ignoring case, so the key "maths"
                // keeps an Id ending in "Maths".
                response = response.Where(x => x.Id.EndsWith(GroupKey, StringComparison.OrdinalIgnoreCase));
            }

            // Flattens the items of all remaining carousel groups into one materialised list.
            CarouselData = response.SelectMany(x => x.Items).ToList();
        }

        private bool GroupKeyProvided() => !string.IsNullOrWhiteSpace(GroupKey);

        public static string GetTitle()
        {
            return "My Courses";
        }

        /// <summary>
        /// For example, GetUrl("maths") gives "/mycourses?group=maths", while null or whitespace
        /// gives "/mycourses".
        /// </summary>
        public static string GetUrl(string courseGroup = null)
        {
            var url = "/mycourses";
            if (!string.IsNullOrWhiteSpace(courseGroup))
            {
                url = $"{url}?{GroupQueryParameterName}={courseGroup}";
            }
            return url;
        }
    }
}
