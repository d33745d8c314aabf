/*
 * Shows one story's chapters as a row of clickable cards, each linking to StoryContent at that
 * chapter. PageTemplate is given InitializeViewAsync as its Initialization callback, and that
 * method is the only place Story and Chapters are set. It loads the user's organisation, role and
 * ABLE version, fetches the story, rejects a role without access, and keeps the chapters the role
 * can see. Until it has run, the page renders an empty heading and an empty row. GetUrl builds
 * this page's address for other pages.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages.Stories.Components;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages.Stories
{
    /// <summary>
    /// The chapters of one story as tiles; each opens StoryContent at that chapter.
    /// </summary>
    [Route("/stories/{StoryCode}/chapters")]
    public class StoryChapters : FeaturePage
    {
        [Inject]
        private IStoryService StoryService { get; set; }

        [Inject]
        private IOrganisationService OrganisationService { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Parameter] public string StoryCode { get; set; }

        private Course Story;

        private CoursePage[] Chapters;

        public StoryChapters()
        {
            // Handed to PageTemplate as its SupportedABLEVersions attribute in BuildRenderTree.
            SupportedABLEVersions = new List<ABLEVersion>() { ABLEVersion.ABLE4 };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            // The first render can happen before the story has loaded, so the heading falls back
            // to empty.
            builder.AddAttribute(1, "Heading", Story == null ? string.Empty : Story.Name);
            builder.AddAttribute(2, "SupportedABLEVersions", SupportedABLEVersions);
            builder.AddAttribute(3, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "row");

                // Each card brings its own column.
                foreach (CoursePage chapter in Chapters ?? Array.Empty<CoursePage>())
                {
                    content.OpenComponent<StoryChapterCard>(7);
                    content.AddAttribute(8, "Name", chapter.Title);
                    // Story cannot be null here: Chapters is non-null only after
                    // InitializeViewAsync has set Story. Every card shares the story's background
                    // image.
                    content.AddAttribute(9, "BackgroundImage", Story.BackgroundImage);
                    // C# foreach gives each iteration its own chapter variable, so each card's
                    // callback navigates to its own chapter.
                    content.AddAttribute(10, "OnClick", EventCallback.Factory.Create(this, () => NavigationManager.NavigateTo(GetChapterUrl(chapter))));
                    content.CloseComponent();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The chapters are those StoryContent steps through: the first module's pages with
        /// content for the role.
        /// </summary>
        private async Task InitializeViewAsync()
        {
            UserOrganisationListItem profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            ABLEVersion ableVersion = await AuthService.GetABLEVersionAsync();

            Story = await StoryService.GetStoryAsync(StoryCode, profile.OrganisationCode, ableVersion);

            // The same role check as StoryContent's, so a story the role cannot see fails the page.
            if (!Story.HasContentAvailable(profile.Role.Name))
            {
                throw new InvalidOperationException($"{profile.Role.Name} does not have access to {Story.Name}.");
            }
            // First() throws if the story has no modules. Pages keep their order: pages A, B and C
            // with B empty for the role give chapters A and C.
            Chapters = Story.Modules.First().Pages.Where(x => x.HasContent(profile.Role.Name)).ToArray();
        }

        /// <summary>
        /// The chapter title goes in StoryContent's query string, which matches it ignoring case.
        /// </summary>
        private string GetChapterUrl(CoursePage chapter) => $"/stories/{StoryCode}?{StoryContent.ChapterQueryParameterName}={Uri.EscapeDataString(chapter.Title)}";

        public static string GetUrl(string storyCode)
        {
            // A code of "abc" gives "/stories/abc/chapters", which matches the Route attribute.
            if (string.IsNullOrWhiteSpace(storyCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(storyCode));
            }

            return $"/stories/{storyCode}/chapters";
        }
    }
}
