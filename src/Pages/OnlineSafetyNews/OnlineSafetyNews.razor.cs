/*
 * Renders the online safety news page inside PageTemplate, which is handed
 * HandleInitializationAsync as its Initialization callback. That callback reads the current
 * organisation and role. If the role has no RSS feed name, it switches the feature off. Otherwise
 * it reads the organisation code claim and fetches the consolidated feed. The resulting flags and
 * Items list decide which one state BuildContent draws: unavailable, error, loading, empty, or a
 * grid of news cards.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages.OnlineSafetyNews;

[Route("/onlinesafetynews")]
public class OnlineSafetyNews : ComponentBase
{
    [Inject]
    private IFeedsService FeedsService { get; set; }

    [Inject]
    private IOrganisationService OrganisationService { get; set; }

    [Inject]
    private IAuthService AuthService { get; set; }

    /// <summary>
    /// Starts true in the constructor and is set false only during initialization, so the
    /// unavailable message outranks every other state in BuildContent.
    /// </summary>
    private bool FeatureAvailable;
    private string OrganisationCode;
    private Role Role;

    /// <summary>
    /// Holds the fetched items newest first by PubDate. It stays null when the feed service returns
    /// null, which BuildContent shows as the no-news message.
    /// </summary>
    private IEnumerable<ConsolidatedFeedItem> Items;
    private bool FetchingItems;
    private bool ItemsFetchFailed;

    public OnlineSafetyNews()
    {
        FeatureAvailable = true;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddAttribute(1, "Initialization", EventCallback.Factory.Create(this, HandleInitializationAsync));
        builder.AddAttribute(2, "Heading", "Online Safety News");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "row");

        // The branches are checked in priority order, so a failed fetch hides the loading text,
        // and the empty check is reached only once fetching has finished.
        if (!FeatureAvailable)
        {
            builder.OpenComponent<ErrorMessage>(10);
            builder.AddAttribute(11, "Message", "Feature unavailable.");
            builder.AddAttribute(12, "Large", true);
            builder.CloseComponent();
        }
        else if (ItemsFetchFailed)
        {
            builder.OpenComponent<ErrorMessage>(13);
            builder.AddAttribute(14, "Large", true);
            builder.CloseComponent();
        }
        else if (FetchingItems)
        {
            builder.AddMarkupContent(15, "<h5>Fetching latest news...</h5>");
        }
        else if (Items.IsNullOrEmpty())
        {
            builder.AddMarkupContent(16, "<h5>No news could be found. Please check back later.</h5>");
        }
        else
        {
            // Each card gets an Id from its position, so the third item becomes "item-2"; the card
            // builds its title element id from this.
            for (var i = 0; i < Items.Count(); i++)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "col-md-6 col-xl-4 mb-4 d-flex flex-column");
                builder.OpenComponent<OnlineSafetyNewsCard>(19);
                builder.AddAttribute(20, nameof(OnlineSafetyNewsCard.Item), Items.ElementAt(i));
                builder.AddAttribute(21, nameof(OnlineSafetyNewsCard.Id), $"item-{i}");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task HandleInitializationAsync()
    {
        var organisationAndRole = await OrganisationService.GetCurrentOrganisationAndRoleAsync();

        // With a blank RssFeedName the feature is switched off, and neither the claim nor the feed
        // is requested.
        if (string.IsNullOrWhiteSpace(organisationAndRole.Role.RssFeedName))
        {
            FeatureAvailable = false;
            return;
        }

        // Role and OrganisationCode must both be set before FetchItemsAsync, which passes them to
        // the feed service.
        Role = organisationAndRole.Role;

        OrganisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);

        await FetchItemsAsync();
    }

    private async Task FetchItemsAsync()
    {
        try
        {
            FetchingItems = true;

            var ableVersion = await AuthService.GetABLEVersionAsync();

            var feeds = await FeedsService.GetConsolidatedFeedAsync(OrganisationCode, Role.Name, ableVersion);
            Items = feeds?.OrderByDescending(x => x.PubDate);

            // Cleared on success so that an earlier failure no longer shows the error message.
            ItemsFetchFailed = false;
        }
        catch
        {
            // Any exception from the version lookup or the feed call ends up here and switches
            // BuildContent to the error message.
            ItemsFetchFailed = true;
        }
        finally
        {
            // Runs on success and on failure, so the loading text never stays up after the call
            // ends.
            FetchingItems = false;
        }
    }
}
