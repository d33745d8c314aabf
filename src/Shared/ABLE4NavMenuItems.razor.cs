/*
 * Builds the ABLE4 side-menu entries for the user's organisation. Each link shows only when a
 * feature flag, the stories check or a viewable directory allows it. FetchFeatureSettingsAsync
 * fills the private flags from the feature, story, organisation and directory services.
 * BuildRenderTree reads those flags to decide which NavMenuLinkItem components to emit, inside a
 * cascading bool that carries NavMenuCollapsed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using System.Text.Json;

namespace ABLEWeb.Shared;

public class ABLE4NavMenuItems : FeatureNavMenuItems
{
    /// <summary>
    /// Maps directory type names to titles; only the keys "Safeguarding", "Authority" and
    /// "National" are checked when setting the directory flags.
    /// </summary>
    private IDictionary<string, string>? ViewableDirectoriesTypes;
    private string? SafeguardingTitle;
    private string? AuthorityNationalDirectoryLink;
    private bool HasSafeguardingDirectory;
    private bool HasAuthorityDirectory;
    private bool HasNationalDirectory;
    private bool HasLatestNews;
    private bool HasStories;
    private Country Country;

    [Inject]
    private Services.IAuthService AuthService { get; set; } = default!;

    [Inject]
    private Services.IStoryService StoryService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<bool>>(0);
        builder.AddAttribute(1, "Value", NavMenuCollapsed);
        // The items render as the cascading value's child content, so they receive the current
        // NavMenuCollapsed value.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildMenuItems);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each item keeps a fixed sequence number (3 to 6), so an item that drops out does not shift
    /// the others in the render diff.
    /// </summary>
    private void BuildMenuItems(RenderTreeBuilder builder)
    {
        if (HasLatestNews)
        {
            AddLinkItem(builder, 3, "Latest News", "latestnews", "latest_news_icon.png", "latest news icon");
        }

        if (HasSafeguardingDirectory)
        {
            AddLinkItem(builder, 4, DirectoryExtension.GetName(DirectoryType.Safeguarding, ABLEVersion.ABLE4), $"directories/{DirectoryType.Safeguarding}", "safeguarding_help_icon.png", "safeguarding help icon");
        }

        if (HasStories)
        {
            AddLinkItem(builder, 5, "Stories", "stories", "user_stories_icon.png", "stories icon");
        }

        // Authority and national directories share one entry that opens the directory selection
        // page, with a title chosen by country.
        if (HasAuthorityDirectory || HasNationalDirectory)
        {
            AddLinkItem(builder, 6, CountryExtension.GetGuidanceDirectoriesTitle(Country), "directoryselection", "authority_guidance_icon.png", "authority guidance icon", "tidy-up-long-text");
        }
    }

    private static void AddLinkItem(RenderTreeBuilder builder, int sequence, string title, string link, string image, string altText, string? cssClass = null)
    {
        // The region lets every call reuse inner sequence numbers 0 to 5 without clashing with
        // other items.
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavMenuLinkItem>(0);
        builder.AddAttribute(1, "Title", title);
        builder.AddAttribute(2, "Link", link);
        builder.AddAttribute(3, "Image", image);
        // Class is set only when given; otherwise sequence 4 is skipped.
        if (cssClass != null)
        {
            builder.AddAttribute(4, "Class", cssClass);
        }
        builder.AddAttribute(5, "AltText", altText);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task FetchFeatureSettingsAsync()
    {
        // These three lookups start without being awaited, so they run while the claim and
        // directory query below are awaited.
        var featuresTask = FeatureService.GetABLE4OrganisationFeaturesAsync(UserProfile.OrganisationCode);

        var hasStoriesTask = StoryService.HasStoriesAsync(UserProfile.OrganisationCode, ABLEVersion.ABLE4, UserProfile.Role.Name);

        var countryTask = OrganisationService.GetCountryAsync(UserProfile.OrganisationCode, ABLEVersion.ABLE4);

        // Get Viewable Directories Types
        ViewableDirectoriesTypes = await DirectoryService.GetViewableDirectoriesByRoleIdAsync(UserProfile.OrganisationCode, UserProfile.Role.Id, ABLEVersion.ABLE4, await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode));

        // The Result reads below happen only after all three tasks finish; if any faults, WhenAll
        // rethrows and none of the flags below is set.
        await Task.WhenAll(featuresTask, hasStoriesTask, countryTask);

        // News comes from the organisation's feature list.
        HasLatestNews = featuresTask.Result.Contains(ABLE4Feature.News);

        HasStories = hasStoriesTask.Result;

        Country = countryTask.Result;

        HasSafeguardingDirectory = ViewableDirectoriesTypes.ContainsKey("Safeguarding");
        if (HasSafeguardingDirectory)
        {
            SafeguardingTitle = ViewableDirectoriesTypes["Safeguarding"];
        }

        HasAuthorityDirectory = ViewableDirectoriesTypes.ContainsKey("Authority");

        HasNationalDirectory = ViewableDirectoriesTypes.ContainsKey("National");
    }
}
