/*
 * Shows a message with links to the digital tests and courses pages for a user with no test
 * results, plus an optional image looked up by the user's domain code. The image URL is fetched
 * once per domain code and kept in a static dictionary shared by every instance in the process. An
 * HTTP failure during the lookup leaves the image out and caches nothing.
 */
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Pages;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Concurrent;

namespace ABLEWeb.Shared.Components;

public class NoTestResults : ComponentBase
{
    /// <summary>
    /// Stays null until the lookup succeeds; the image element is skipped while it is blank.
    /// </summary>
    private string CurrentImageUrl;
    /// <summary>
    /// A static map from domain code to image URL, so it lasts for the process lifetime and serves
    /// every user with the same domain code.
    /// </summary>
    private static ConcurrentDictionary<string, string> ImageUrls = new();

    [Inject]
    private ILayoutService LayoutService { get; set; }

    [Inject]
    private IAuthService AuthService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "no-results");

        builder.OpenElement(2, "h5");
        builder.AddAttribute(3, "class", "w-100");
        builder.AddMarkupContent(4, "\n        You haven't completed any tests yet,\n        ");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "href", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.DigitalTest));
        builder.AddContent(7, "click here");
        builder.CloseElement();
        builder.AddMarkupContent(8, " to access Digital Tests or\n        ");
        builder.OpenElement(9, "a");
        builder.AddAttribute(10, "href", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.Course));
        builder.AddContent(11, "click here");
        builder.CloseElement();
        builder.AddMarkupContent(12, " to access the courses.\n    ");
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(CurrentImageUrl))
        {
            builder.OpenElement(13, "img");
            builder.AddAttribute(14, "id", "no-results-image");
            builder.AddAttribute(15, "class", "mt-4");
            builder.AddAttribute(16, "src", CurrentImageUrl);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        string domainCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);

        try
        {
            // A cache hit skips both the version lookup and the layout service call.
            if (ImageUrls.ContainsKey(domainCode))
            {
                CurrentImageUrl = ImageUrls[domainCode];
                return;
            }

            Common.Enums.ABLEVersion version = await AuthService.GetABLEVersionAsync();
            string url = await LayoutService.GetImageUrlAsync(domainCode, "noTestResults", version);
            // If another instance cached this domain first, `TryAdd` keeps that earlier value,
            // though this instance still shows the URL it fetched.
            ImageUrls.TryAdd(domainCode, url);
            CurrentImageUrl = url;
        }
        catch (HttpResponseException)
        {
            // Ignore
        }
    }
}
