/*
 * Loads a story for the current organisation and role and tracks which of its chapters is shown.
 * InitializeViewAsync gets the profile, then the story. It keeps the first module's pages that
 * have content for the role as the chapter list. It then picks the starting chapter by title from
 * the "c" query value, falling back to the first chapter. The move methods step through that list
 * and stop at its ends.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ABLEWeb.Pages.Stories
{
    [Route("/stories/{StoryCode}")]
    public partial class StoryContent : FeaturePage
    {
        [Inject]
        private IStoryService StoryService { get; set; }

        [Inject]
        private IOrganisationService OrganisationService { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }

        [Inject]
        private IJSHelperService JavaScriptHelperService { get; set; }

        public const string ChapterQueryParameterName = "c";

        private const string IFrameId = "storyPageContent";

        [Parameter] public string StoryCode { get; set; }

        [Parameter]
        [SupplyParameterFromQuery(Name = ChapterQueryParameterName)]
        public string ChapterQueryParameter { get; set; }

        private ABLEWeb.Models.CoursePage CurrentChapter;

        private ABLEWeb.Models.CoursePage[] Chapters;

        private ABLEWeb.Models.Course Story;

        private ABLEWeb.Models.UserOrganisationListItem Profile;

        public StoryContent() : base()
        {
            // Only ABLE4 is listed; the rendering half passes this list to PageTemplate.
            SupportedABLEVersions = new List<ABLEVersion>() { ABLEVersion.ABLE4 };
        }

        private async Task InitializeViewAsync()
        {
            // Must come before FetchStoryAsync, which reads the organisation code and role from
            // Profile.
            Profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();

            await FetchStoryAsync();

            if (string.IsNullOrWhiteSpace(ChapterQueryParameter))
            {
                // Throws if no chapter has content for the role.
                CurrentChapter = Chapters.First();
            }
            else
            {
                // The query parameter arrives decoded already; unescaping it again leaves a "+" in
                // a title as it is.
                ChapterQueryParameter = Uri.UnescapeDataString(ChapterQueryParameter);

                // Title matching ignores case, so "c=intro" selects a chapter titled "Intro"; a
                // title that matches nothing falls back to the first chapter.
                CurrentChapter = Chapters.FirstOrDefault(x => x.Title.Equals(ChapterQueryParameter, StringComparison.OrdinalIgnoreCase), Chapters.First());
            }
        }

        private async Task FetchStoryAsync()
        {
            var ableVersion = await AuthService.GetABLEVersionAsync();

            Story = await StoryService.GetStoryAsync(StoryCode, Profile.OrganisationCode, ableVersion);

            // A role without access stops initialization with an exception before any chapter is
            // chosen.
            if (!Story.HasContentAvailable(Profile.Role.Name))
            {
                throw new InvalidOperationException($"{Profile.Role.Name} does not have access to {Story.Name}.");
            }

            Chapters = Story.Modules.First().Pages.Where(x => x.HasContent(Profile.Role.Name)).ToArray();
        }

        private void MoveToNextChapter()
        {
            var currentChapterIndex = GetCurrentChapterIndex();

            // At the last index, such as index 2 of 3 chapters, the current chapter stays as it
            // is.
            if (currentChapterIndex < Chapters.Length - 1)
            {
                CurrentChapter = Chapters[currentChapterIndex + 1];
            }
        }

        private void MoveToPreviousChapter()
        {
            var currentChapterIndex = GetCurrentChapterIndex();

            // At index 0 the first chapter stays current.
            if (currentChapterIndex != 0)
            {
                CurrentChapter = Chapters[currentChapterIndex - 1];
            }
        }

        private int GetCurrentChapterIndex() => Array.IndexOf(Chapters, CurrentChapter);

        /// <summary>
        /// Picks the content item whose role matches the profile's role, ignoring case; First
        /// throws if none does.
        /// </summary>
        private ABLEWeb.Models.CoursePageContentItem GetCurrentChapterContent() => CurrentChapter.ContentItems.First(x => x.Role.Equals(Profile.Role.Name, StringComparison.OrdinalIgnoreCase));
    }
}
