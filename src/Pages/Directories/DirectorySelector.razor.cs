/*
 * Page at /directoryselection that shows the directory types the current user may view as cards
 * and navigates to the chosen one. PageTemplate receives InitializeViewAsync as its Initialization
 * callback. That method collects the organisation code, parent organisation code, role, version
 * and country, asks the directory service for viewable types, and builds CardItems from the
 * "National" and "Authority" keys. When exactly one card results, the page redirects straight to
 * it.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Extensions;
using ABLEWeb.Modals;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Pages.Directories;

[Route("/directoryselection")]
public class DirectorySelector: FeaturePage
{
    [Inject] private IDirectoryService DirectoryService { get; set; }

    [Inject] private IAuthService AuthService { get; set; }
    
    [Inject] private IOrganisationService OrganisationService { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }

    

    /// <summary>
    /// Null until InitializeViewAsync sets it, so the heading passed to PageTemplate is null on
    /// renders before that.
    /// </summary>
    private Enums.Country? CurrentOrganisationCountry;

    private IList<CardViewModel> CardItems;

    /// <summary>
    /// Keys are directory type names compared as exact strings. Values are the titles shown on the
    /// cards.
    /// </summary>
    private IDictionary<string, string> ViewableDirectoriesTypes;

    /// <summary>
    /// PageTemplate is given only ABLE4 as a supported version.
    /// </summary>
    public DirectorySelector()
    {
        // This list is passed to PageTemplate as its SupportedABLEVersions parameter on every
        // render.
        SupportedABLEVersions = new List<ABLEVersion>
        {
            ABLEVersion.ABLE4
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddAttribute(1, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
        builder.AddAttribute(2, "Heading", CurrentOrganisationCountry?.GetGuidanceDirectoriesTitle());
        builder.AddAttribute(3, "SupportedABLEVersions", SupportedABLEVersions);
        // CardItems is null until initialization finishes, so ItemSelector may receive null on
        // early renders.
        builder.AddAttribute(4, "ChildContent", new RenderFragment(content =>
        {
            content.OpenComponent<ItemSelector<CardViewModel>>(5);
            content.AddAttribute(6, "Items", CardItems);
            content.AddAttribute(7, "TitleSelector", new Func<CardViewModel, string>(x => x.Title));
            content.AddAttribute(8, "BackgroundImageSelector", new Func<CardViewModel, string>(x => x.BackgroundImage));
            // Card links are relative, for example "directories/National". Navigation adds a
            // history entry and does not force a page reload.
            content.AddAttribute(9, "OnClick", EventCallback.Factory.Create<CardViewModel>(this, x => NavigationManager.NavigateTo(x.Link, false, false)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected async Task InitializeViewAsync()
    {
        UserOrganisationListItem currentOrg = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
        // The organisation code comes from the first lookup. The role id used below comes from the
        // second call's result in userProfile.
        var currentOrganisationCode = currentOrg.OrganisationCode;
        string parentOrganisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
        var userProfile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
        ABLEVersion ableVersion = await AuthService.GetABLEVersionAsync();
        CurrentOrganisationCountry = await OrganisationService.GetCountryAsync(currentOrganisationCode, ableVersion);
        // The parent organisation code from the auth claim goes along with the current code, role
        // id and version to decide which directory types are viewable.
        ViewableDirectoriesTypes = await DirectoryService.GetViewableDirectoriesByRoleIdAsync(currentOrganisationCode, userProfile.Role.Id, ableVersion, parentOrganisationCode);

        CardItems = new List<CardViewModel>();

        // Only the "National" and "Authority" keys become cards, in that order, and any other key
        // is ignored. The enum name is interpolated into the link, so DirectoryType.National
        // yields "directories/National".
        if (ViewableDirectoriesTypes.ContainsKey("National"))
        {
            var national = new CardViewModel
            {
                Title = ViewableDirectoriesTypes["National"],
                Link = $"directories/{Enums.DirectoryType.National}",
                BackgroundImage = "images/resources/national-guidance.png"
            };

            CardItems.Add(national);
        }

        if (ViewableDirectoriesTypes.ContainsKey("Authority"))
        {
            var authority = new CardViewModel
            {
                Title = ViewableDirectoriesTypes["Authority"],
                Link = $"directories/{Enums.DirectoryType.Authority}",
                BackgroundImage = "images/resources/la-guidance.png"
            };

            CardItems.Add(authority);
        }

        // With a single option the selector is skipped. Using replace: true keeps this page out of
        // history, so Back does not land here and redirect forward again. With zero cards no
        // redirect happens and an empty selector is shown.
        if (CardItems.Count() == 1)
        {
            NavigationManager.NavigateTo(CardItems.First().Link, forceLoad: false, replace: true);
        }
    }


    /// <summary>
    /// Plain holder for what ItemSelector needs per card: the title, background image path and
    /// navigation target.
    /// </summary>
    private class CardViewModel
    {
        public string Title { get; set; }
        public string BackgroundImage { get; set; }
        public string Link { get; set; }
    }
}
