/*
 * Wraps a page in a header bar and decides whether the page's own content may be shown. During
 * initialization it shows a loader, reads the domain configuration and the user's version, and
 * rejects versions outside SupportedABLEVersions. It then checks the organisation's features
 * against the required list for that version, and only then runs the page's Initialization
 * callback. Until that finishes only the header renders; afterwards the body shows a general
 * error, a feature-unavailable message or ChildContent, in that order of precedence.
 */
using ABLEWeb.Common;
using ABLEWeb.Common.Enums;
using ABLEWeb.Common.Extensions;
using ABLEWeb.Common.Models;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared.Components;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MShortt.NET.Helpers.Extensions;
using System.Linq.Expressions;

namespace ABLEWeb.Shared;
public class PageTemplate : ComponentBase
{
    #region Properties
    [Inject]
    private IneqeComponentLibrary.Loader.IneqeLoaderService LoaderService { get; set; }
    [Inject]
    private IAzureFunctionsService AzureFunctionsService { get; set; }
    [Inject]
    private IFeatureService FeatureService { get; set; }
    [Inject]
    private IJSHelperService JavaScriptHelperService { get; set; }
    [Inject]
    private IOrganisationService OrganisationService { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    [Inject]
    private IWebAssemblyHostEnvironment Environment { get; set; }
    [Parameter]
    [EditorRequired]
    public string Heading { get; set; }
    [Parameter]
    public bool NavEnabled { get; set; }
    [Parameter]
    public EventCallback Initialization { get; set; }
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter]
    public IEnumerable<ABLEVersion> SupportedABLEVersions { get; set; }
    [Parameter]
    public IEnumerable<Enums.ABLE3Feature> RequiredABLE3Features { get; set; }
    [Parameter]
    public PageTemplateFeatureMatchPattern RequiredABLE3FeaturesMatchPattern { get; set; }
    [Parameter]
    public IEnumerable<Enums.ABLE4Feature> RequiredABLE4Features { get; set; }
    [Parameter]
    public PageTemplateFeatureMatchPattern RequiredABLE4FeaturesMatchPattern { get; set; }
    private ABLEVersion ABLEVersion;
    private DomainConfigurationProfile DomainConfiguration;
    /// <summary>
    /// False until OnInitializedAsync ends, whether it succeeded or not; the body area is omitted
    /// while it is false.
    /// </summary>
    private bool Loaded;
    private bool Error;
    /// <summary>
    /// Starts true and is turned false only by a version or feature check, so a page with no
    /// requirements is available.
    /// </summary>
    private bool FeaturesAvailable = true;
    private bool ShowBellIcon;
    #endregion
    #region Render
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "navbar navbar-expand navbar-light topbar mb-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row mt-3 w-100");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-md-6");
        builder.OpenElement(6, "h4");
        builder.AddAttribute(7, "class", "navText");
        builder.AddContent(8, Heading);
        // The back arrow sits inside the h4 after the heading text, and its float-start class
        // places it to the left.
        if (NavEnabled)
        {
            builder.OpenElement(9, "i");
            builder.AddAttribute(10, "class", "fa fa-angle-left float-start me-3 mt-1 interactive");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JavaScriptHelperService.GoBackAsync()));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        if (ShowBellIcon)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-md-4 text-end align-content-around");
            builder.OpenComponent<BellIcon>(14);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        if (Loaded)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "container-fluid top-spacing");
            // An exception during initialization takes precedence over a failed feature check, and
            // ErrorMessage then shows its default text.
            if (Error)
            {
                builder.OpenComponent<ErrorMessage>(17);
                builder.AddAttribute(18, "Large", true);
                builder.CloseComponent();
            }
            else if (!FeaturesAvailable)
            {
                builder.OpenComponent<ErrorMessage>(19);
                builder.AddAttribute(20, "Large", true);
                builder.AddAttribute(21, "Message", "Feature unavailable.");
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(22, ChildContent);
            }
            builder.CloseElement();
        }
    }
    #endregion
    #region Load Component
    protected override async Task OnInitializedAsync()
    {
        await LoaderService.ShowLoader();
        try
        {
            DomainConfiguration = await AzureFunctionsService.GetDomainConfigurationAsync();
            ABLEVersion = await AuthService.GetABLEVersionAsync();

            // A null list means no version restriction. For example, SupportedABLEVersions =
            // [ABLE4] with an ABLE3 user sets FeaturesAvailable false, so feature evaluation and
            // Initialization are both skipped and "Feature unavailable." is shown.
            if (SupportedABLEVersions is not null &&
                !SupportedABLEVersions.Any(x => x == ABLEVersion))
            {
                FeaturesAvailable = false;
            }

            if (FeaturesAvailable)
            {
                await EvaluateFeaturesAsync();
            }

            // Checked again because EvaluateFeaturesAsync can turn it false; the page's own
            // loading runs only for an allowed page.
            if (FeaturesAvailable)
            {
                if (Initialization.HasDelegate)
                {
                    await Initialization.InvokeAsync();
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown by the page's Initialization callback, ends here
            // and is shown as the generic error. Details are written to the console only in the
            // development environment.
            Error = true;
            if (Environment.IsDevelopment())
            {
                string stackTrace = ex.StackTrace.TrimStart();
                Console.WriteLine(ex.Message + " " + stackTrace);
            }
        }
        // Reached after both success and a caught exception, so in either case the loader is
        // hidden and the body area rendered.
        await LoaderService.HideLoader();
        Loaded = true;
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Resolves the organisation from the current organisation-and-role profile, falling back to
    /// the domain parent organisation claim when there is no profile. It then loads that
    /// organisation's features for the user's version.
    /// </summary>
    private async Task EvaluateFeaturesAsync()
    {
        UserOrganisationListItem profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
        string organisationCode = profile is null
            ? await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode)
            : profile.OrganisationCode;
        switch (ABLEVersion)
        {
            case ABLEVersion.ABLE3:
                var features = await FeatureService.GetABLE3OrganisationFeaturesAsync(organisationCode);
                // A null or empty required list leaves FeaturesAvailable unchanged. With the All
                // pattern the collection overload of Contains decides; any other pattern needs one
                // match, so required [A, B] passes when the organisation has only B.
                if (RequiredABLE3Features.IsNotNullAndHasAny())
                {
                    FeaturesAvailable = RequiredABLE3FeaturesMatchPattern == PageTemplateFeatureMatchPattern.All
                        ? features.Contains(RequiredABLE3Features)
                        : RequiredABLE3Features.Any(x => features.Contains(x));
                }
                // The bell needs all four conditions: not disabled for the domain, a current
                // profile, a version with the unread-notification system, and the push
                // notifications feature.
                ShowBellIcon = !DomainConfiguration.DisableBellIcon &&
                    profile is not null &&
                    ABLEVersion.HasUnreadNotificationsSystem() &&
                    features.Contains(Enums.ABLE3Feature.PushNotifications);
                break;
            case ABLEVersion.ABLE4:
                var able4Features = await FeatureService.GetABLE4OrganisationFeaturesAsync(organisationCode);
                // Same rules as the ABLE3 case, applied to the ABLE4 feature list and match
                // pattern.
                if (RequiredABLE4Features.IsNotNullAndHasAny())
                {
                    FeaturesAvailable = RequiredABLE4FeaturesMatchPattern == PageTemplateFeatureMatchPattern.All
                        ? able4Features.Contains(RequiredABLE4Features)
                        : RequiredABLE4Features.Any(x => able4Features.Contains(x));
                }
                ShowBellIcon = !DomainConfiguration.DisableBellIcon &&
                    profile is not null &&
                    ABLEVersion.HasUnreadNotificationsSystem() &&
                    able4Features.Contains(Enums.ABLE4Feature.PushNotifications);
                break;
            // Any other version has no feature checks: the page is available and no bell is shown.
            default:
                FeaturesAvailable = true;
                ShowBellIcon = false;
                break;
        }
    }
    #endregion
}
