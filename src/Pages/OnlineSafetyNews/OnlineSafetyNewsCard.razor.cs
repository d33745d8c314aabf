/*
 * Renders one news item as a clickable card, taking its thumbnail, title, publication date and
 * action label from the ConsolidatedFeedItem parameter. OnParametersSet rejects a blank Id or a
 * null Item and registers a single text-fit entry for the title. BuildRenderTree then attaches
 * that entry to the title element through an element reference. Clicking the card cancels the
 * browser's own navigation. HandleClick then either passes RSS items to NavigateToIFrame or turns
 * YouTube watch links into a video URL for NavigateTo.
 */
using ABLEWeb.Enums;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MShortt.NET.Helpers.Exceptions;
using MShortt.NET.Helpers.Extensions;
using System.Web;
using static ABLEWeb.Shared.Components.RequiresTextFit;

namespace ABLEWeb.Pages.OnlineSafetyNews;

public class OnlineSafetyNewsCard : RequiresTextFit
{
    /// <summary>
    /// Added as a valueless attribute on every element this component builds, and written inline in
    /// the raw markup strings, so style rules tied to that attribute apply to this card's elements.
    /// </summary>
    private const string CssScope = "b-mxwmge95tz";

    [Parameter, EditorRequired]
    public string Id { get; set; }

    [Parameter, EditorRequired]
    public ConsolidatedFeedItem Item { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        // Default navigation to href is suppressed, so where the click goes is decided only by
        // HandleClick, even though the anchor still carries the item's link.
        builder.AddEventPreventDefaultAttribute(1, "onclick", true);
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(3, "class", "text-main btn-link");
        builder.AddAttribute(4, "href", Item.Link);
        builder.AddAttribute(5, "style", "cursor: pointer;");
        builder.AddAttribute(6, CssScope);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card online-safety-news-card flex-grow-1");
        builder.AddAttribute(9, CssScope);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card online-safety-news-thumbnail-card");
        builder.AddAttribute(12, CssScope);
        // The same thumbnail is drawn twice, once with the background class and once as the card's
        // top image; both get alt text built from the title.
        builder.OpenElement(13, "img");
        builder.AddAttribute(14, "class", "online-safety-news-thumbnail-background");
        builder.AddAttribute(15, "src", Item.Thumbnail);
        builder.AddAttribute(16, "alt", $"{Item.Title} image");
        builder.AddAttribute(17, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n            ");
        builder.OpenElement(19, "img");
        builder.AddAttribute(20, "class", "card-img-top online-safety-news-thumbnail");
        builder.AddAttribute(21, "src", Item.Thumbnail);
        builder.AddAttribute(22, "alt", $"{Item.Title} image");
        builder.AddAttribute(23, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n        ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "card-body");
        builder.AddAttribute(27, CssScope);
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "row");
        builder.AddAttribute(30, CssScope);
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "col");
        builder.AddAttribute(33, CssScope);

        // Only the first text-fit entry is used. It holds the id "{Id}-Title" set in
        // OnParametersSet, so for Id "item-2" the title div gets the id "item-2-Title".
        var titleTextFitElement = TextFitElements.FirstOrDefault();
        if (titleTextFitElement != null)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "id", titleTextFitElement.Id);
            builder.AddAttribute(36, "class", "online-safety-news-card-title-container");
            builder.AddAttribute(37, CssScope);
            // The captured reference is stored on the entry, so the text-fit entry points at the
            // rendered title element.
            builder.AddElementReferenceCapture(38, reference => titleTextFitElement.Reference = reference);
            builder.AddContent(39, Item.Title);
            builder.CloseElement();
        }

        builder.OpenElement(40, "small");
        builder.AddAttribute(41, "class", "online-safety-news-card-date");
        builder.AddAttribute(42, CssScope);
        builder.AddContent(43, Item.PubDate.ToLocalizedUserFriendlyString(true, true));
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n\n                    ");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "card-footer bg-transparent online-safety-news-card-footer border-0 pt-3 pb-3");
        builder.AddAttribute(47, CssScope);
        builder.AddMarkupContent(48, "<hr class=\"bg-danger\" b-mxwmge95tz>\n                        ");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "row");
        builder.AddAttribute(51, CssScope);
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "col");
        builder.AddAttribute(54, CssScope);
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, "class", "btn-link text-main float-end");
        builder.AddAttribute(57, "style", "margin-right: -1rem");
        builder.AddAttribute(58, CssScope);
        // RSS items get "Read Now" and every other feed type gets "Watch Now", matching the split
        // in HandleClick between NavigateToIFrame and the video URL.
        builder.AddContent(59, Item.FeedType == ConsolidatedFeedItem.FeedTypeOption.Rss ? "Read Now" : "Watch Now");
        builder.AddMarkupContent(60, "\n                                    <i class=\"fa fa-arrow-right\" b-mxwmge95tz></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // These closes unwind, in order, the column, the row, the card body, the card and the
        // outer anchor.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // These checks run on every parameter set, so a bad Id or a null Item throws before any
        // render reads Item.
        if (string.IsNullOrWhiteSpace(Id))
        {
            throw new NullEmptyWhiteSpaceException(nameof(Id));
        }

        if (Item == null)
        {
            throw new ArgumentNullException(nameof(Item));
        }

        // The entry is added only while the list is empty, so repeated parameter updates add no
        // duplicates; a later change of Id keeps the first title id.
        if (!TextFitElements.Any())
        {
            TextFitElements.Add(new TextFitElement()
            {
                Id = $"{Id}-Title"
            });
        }
    }

    private void HandleClick()
    {
        // RSS links go to NavigateToIFrame together with the title; every other feed type falls
        // through to the video branch.
        if (Item.FeedType == ConsolidatedFeedItem.FeedTypeOption.Rss)
        {
            NavigationManager.NavigateToIFrame(Item.Link, Item.Title);

            return;
        }

        // Actually a YouTube link.
        // Example of a link from the backend: https://www.youtube.com/watch?v=<VIDEO_ID>
        // And we need it to be this: https://www.youtube.com/embed/<VIDEO_ID>
        // We can get away with this since this has to be a valid link from the backend.

        var uri = new Uri(Item.Link, UriKind.Absolute);
        // The link must be absolute or the Uri constructor throws. ParseQueryString on "?v=abc123"
        // yields "abc123", and a link without v gives a null id.
        var videoId = HttpUtility.ParseQueryString(uri.Query).Get("v");
        // NavigateTo opens the URL that Video.GetUrl builds from the platform, id and title, not
        // the original link.
        var videoUrl = Video.GetUrl(VideoPlatform.YouTube, videoId, Item.Title);

        NavigationManager.NavigateTo(videoUrl);
    }
}
