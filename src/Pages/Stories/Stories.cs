/*
 * Builds the stories page: it wraps an ItemSelector of Course tiles in PageTemplate and hands
 * PageTemplate InitializeViewAsync as its Initialization callback. That callback looks up the
 * current organisation and role and the user's ABLE version, then loads the stories into Items,
 * which the tiles read on the next render. A tile click navigates to the chapter page for that
 * story's code.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Pages.Stories
{
    /// <summary>
    /// The stories of the current organisation for the role as tiles; each opens its chapters.
    /// </summary>
    [Route("/stories")]
    public class Stories : FeaturePage
    {
        [Inject]
        private IStoryService StoryService { get; set; }

        [Inject]
        private IOrganisationService OrganisationService { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Null until InitializeViewAsync has finished, so the selector is first given no items.
        /// </summary>
        private IEnumerable<Course> Items;

        public Stories()
        {
            // Set in the constructor so the list exists before the first render passes it to
            // PageTemplate; only ABLE4 is listed.
            SupportedABLEVersions = new List<ABLEVersion>() { ABLEVersion.ABLE4 };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddAttribute(1, "Heading", "Stories");
            builder.AddAttribute(2, "SupportedABLEVersions", SupportedABLEVersions);
            builder.AddAttribute(3, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ItemSelector<Course>>(5);
                content.AddAttribute(6, "ItemsName", "stories");
                content.AddAttribute(7, "Items", Items);
                content.AddAttribute(8, "TitleSelector", new Func<Course, string>(x => x.Name));
                content.AddAttribute(9, "BackgroundImageSelector", new Func<Course, string>(x => x.BackgroundImage));
                // Uses the clicked course's Code to build the StoryChapters URL.
                content.AddAttribute(10, "OnClick", EventCallback.Factory.Create<Course>(this, x => NavigationManager.NavigateTo(StoryChapters.GetUrl(x.Code))));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task InitializeViewAsync()
        {
            // Both lookups finish before the query, since the organisation code, version and role
            // name all feed GetStoriesAsync.
            UserOrganisationListItem profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            ABLEVersion ableVersion = await AuthService.GetABLEVersionAsync();

            Items = await StoryService.GetStoriesAsync(profile.OrganisationCode, ableVersion, profile.Role.Name);
        }
    }
}
