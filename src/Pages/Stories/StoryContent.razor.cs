/*
 * Renders the story page as a PageTemplate, passing the story name as heading, the supported
 * versions, and InitializeViewAsync as its initialization. The child content is a card holding the
 * chapter title and back arrow, the chapter content in an iframe, and Previous, Full Screen and
 * Next buttons. The buttons call the chapter-moving methods of the other half of this class. Each
 * re-render reads CurrentChapter again, so a move updates the title, the content and the button
 * states. Every element carries the scope attribute, through OpenScopedDiv or through explicit
 * calls.
 */
using ABLEWeb.Models;
using ABLEWeb.Pages.Stories.Components;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace ABLEWeb.Pages.Stories
{
    public partial class StoryContent
    {
        /// <summary>
        /// CSS isolation scope marker for this page's scoped styles, added to every element
        /// rendered here.
        /// </summary>
        private const string ScopeAttribute = "b-c4kpve5er7";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            // Empty until FetchStoryAsync has loaded the story.
            builder.AddAttribute(1, "Heading", Story == null ? string.Empty : Story.Name);
            builder.AddAttribute(2, "SupportedABLEVersions", SupportedABLEVersions);
            builder.AddAttribute(3, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildChapterView);
            builder.CloseComponent();
        }

        /// <summary>
        /// Reads CurrentChapter, Chapters and Story without null checks, so it must only render
        /// after InitializeViewAsync has set them.
        /// </summary>
        private void BuildChapterView(RenderTreeBuilder builder)
        {
            // Each OpenScopedDiv call takes three sequence numbers, so the numbers passed step by
            // three: 5, 8, 11 and so on.
            OpenScopedDiv(builder, 5, "row");
            OpenScopedDiv(builder, 8, "col");
            OpenScopedDiv(builder, 11, "row");
            OpenScopedDiv(builder, 14, "col");
            OpenScopedDiv(builder, 17, "card story-content-card");

            // Title bar with the chapter name and a back arrow.
            OpenScopedDiv(builder, 20, "card-title");
            OpenScopedDiv(builder, 23, "row");
            OpenScopedDiv(builder, 26, "col");
            OpenScopedDiv(builder, 29, "row");
            OpenScopedDiv(builder, 32, "col");
            builder.OpenElement(35, "h4");
            builder.AddAttribute(36, "class", "m-4");
            builder.AddAttribute(37, ScopeAttribute);
            builder.AddContent(38, CurrentChapter.Title);
            builder.AddMarkupContent(39, "\n                                                ");
            builder.OpenElement(40, "i");
            builder.AddAttribute(41, "class", "fa fa-angle-left float-start me-3 mt-1 interactive");
            // The back arrow calls the JavaScript helper's GoBackAsync instead of linking to a
            // fixed address.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JavaScriptHelperService.GoBackAsync()));
            builder.AddAttribute(43, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();
            // Closes the column, row, column, row and card-title divs opened for the title bar.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n                        ");

            // Chapter content frame.
            OpenScopedDiv(builder, 45, "card-body");
            OpenScopedDiv(builder, 48, "row");
            OpenScopedDiv(builder, 51, "col");
            OpenScopedDiv(builder, 54, "row");
            OpenScopedDiv(builder, 57, "col");
            // Bootstrap's ratio classes keep the frame at a 16:9 aspect ratio.
            OpenScopedDiv(builder, 60, "container iframe-container ratio ratio-16x9");
            builder.OpenComponent<SourcelessIFrame>(63);
            builder.AddAttribute(64, "scrolling", "yes");
            builder.AddAttribute(65, "allowfullscreen", true);
            // This is the same id that ShowFullScreenAsync targets below.
            builder.AddAttribute(66, "Id", IFrameId);
            // The URL is passed as a delegate, so every call reads the chapter that is current at
            // that moment, not the one current when this frame was built.
            builder.AddAttribute(67, "GetContentUrl", new Func<string>(() => GetCurrentChapterContent().Url));
            builder.CloseComponent();
            // Closes the ratio container, column, row, column, row and card-body.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(68, "\n                        ");

            // Navigation buttons.
            OpenScopedDiv(builder, 69, "card-footer story-page-footer border-0 bg-transparent");
            // Read once per render for both buttons; with five chapters, index 0 disables Previous
            // and index 4 disables Next, and a single chapter disables both.
            var currentChapterIndex = GetCurrentChapterIndex();
            OpenScopedDiv(builder, 72, "row mt-2");

            OpenScopedDiv(builder, 75, "col text-start");
            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "class", "btn btn-main story-page-btns");
            builder.AddAttribute(80, "id", "prev");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveToPreviousChapter));
            builder.AddAttribute(82, "disabled", currentChapterIndex == 0);
            builder.AddAttribute(83, ScopeAttribute);
            builder.AddMarkupContent(84, "\n                                            Previous Chapter\n                                        ");
            builder.CloseElement();
            builder.CloseElement();

            // The Full Screen column appears only for stories that ask for it; without it, the row
            // holds two columns.
            if (Story.FullScreen)
            {
                OpenScopedDiv(builder, 85, "col text-center");
                builder.OpenElement(88, "button");
                builder.AddAttribute(89, "class", "btn btn-main story-page-btns");
                builder.AddAttribute(90, "id", "fullScreen");
                builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JavaScriptHelperService.ShowFullScreenAsync(IFrameId, true)));
                builder.AddAttribute(92, ScopeAttribute);
                builder.AddMarkupContent(93, "\n                                                Full Screen\n                                            ");
                builder.CloseElement();
                builder.CloseElement();
            }

            OpenScopedDiv(builder, 94, "col text-end");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "btn btn-main story-page-btns");
            builder.AddAttribute(99, "id", "next");
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveToNextChapter));
            builder.AddAttribute(101, "disabled", currentChapterIndex == Chapters.Length - 1);
            builder.AddAttribute(102, ScopeAttribute);
            builder.AddMarkupContent(103, "\n                                            Next Chapter\n                                        ");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the button row, the footer, the card and the four layout divs opened at the
            // start.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Opens a div with its class and the scope attribute, using sequence, sequence + 1 and
        /// sequence + 2; the caller closes the div and must leave those three numbers unused
        /// elsewhere.
        /// </summary>
        private static void OpenScopedDiv(RenderTreeBuilder builder, int sequence, string cssClass)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, ScopeAttribute);
        }
    }
}
