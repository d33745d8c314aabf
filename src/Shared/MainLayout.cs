/*
 * Frames authenticated pages with the navigation menu beside the routed content. After the first
 * render it applies per-organisation styling through JavaScript modules. It reads the version and
 * organisation code from the auth service, builds the organisation's stylesheet URL from the Web
 * API client's base address, injects that stylesheet and then a shared overrides file, and loads
 * the organisation's fonts. On disposal it removes the organisation stylesheet and releases both
 * modules.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace ABLEWeb.Shared;
public class MainLayout : LayoutComponentBase, IAsyncDisposable
{
    #region Properties
    [Inject]
    private ILayoutService LayoutService { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    [Inject]
    private IHttpClientFactory HttpClientFactory { get; set; }
    [Inject]
    private IJSHelperService JsHelperService { get; set; }
    /// <summary>
    /// Kept after injection so DisposeAsync can remove the same stylesheet it added.
    /// </summary>
    private string OrganisationStylesheetUrl;
    private string OrganisationCode;
    private IJSObjectReference StylesheetModule;
    private IJSObjectReference FontModule;
    private ABLEVersion ABLEVersion;
    #endregion
    #region Render
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "main-layout-container");
        builder.AddAttribute(2, "class", "page");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", "wrapper");
        builder.OpenComponent<NavMenu>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\n        ");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "id", "content-wrapper");
        builder.AddAttribute(9, "class", "d-flex flex-column");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "id", "content");
        builder.AddContent(12, Body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion
    #region Initialization
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Styling is applied once, on the first render only. The version and organisation code are
        // read first because the stylesheet URL and the font lookup both depend on them.
        if (firstRender)
        {
            ABLEVersion = await AuthService.GetABLEVersionAsync();
            OrganisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            StylesheetModule = await JsHelperService.GetModuleAsync("./js/modules/stylesheet-injection.js");
            FontModule = await JsHelperService.GetModuleAsync("./js/modules/font-injection.js");
            FetchOrganisationStylesheetUrl();
            await StylesheetModule.InvokeVoidAsync("injectStylesheetIntoHead", OrganisationStylesheetUrl);
            await StylesheetModule.InvokeVoidAsync("injectStylesheetIntoHead", "css/webthemeoverrides.css");
            await ApplyOrganisationFontsAsync();
        }
    }
    /// <summary>
    /// Appends organisations/{code}/stylesheet to the base address, adding a slash first when it
    /// lacks one. A base path ending in api therefore becomes
    /// .../api/organisations/{code}/stylesheet rather than .../apiorganisations/....
    /// </summary>
    private void FetchOrganisationStylesheetUrl()
    {
        var webApiMetadataName = HttpClientMetadata.WebApi.GetName(ABLEVersion);
        string baseUrl = HttpClientFactory.CreateClient(webApiMetadataName).BaseAddress.AbsoluteUri;
        if (!baseUrl.EndsWith('/'))
        {
            baseUrl += "/";
        }
        OrganisationStylesheetUrl = $"{baseUrl}organisations/{OrganisationCode}/stylesheet";
    }
    #endregion
    #region Apply Custom Fonts
    private async Task ApplyOrganisationFontsAsync()
    {
        var theme = await LayoutService.GetFontAsync(OrganisationCode, ABLEVersion);
        // For each font face the file is downloaded and its family applied to the
        // main-layout-container element, which scopes the fonts to this layout's root.
        foreach (var font in theme.Faces)
        {
            await FontModule.InvokeVoidAsync("downloadFont", font.FamilyName, font.FileUrl, font.Style?.ToString(), font.Weight);
            await FontModule.InvokeVoidAsync("applyFontFamily", font.FamilyName, "main-layout-container");
        }
    }
    #endregion
    #region Stylesheet cleanup
    public async ValueTask DisposeAsync()
    {
        // Each module is checked separately, because either can still be null if disposal happens
        // before the first-render setup assigned it.
        if (StylesheetModule is not null)
        {
            await StylesheetModule.InvokeVoidAsync("removeStylesheetFromHead", OrganisationStylesheetUrl);
            await StylesheetModule.DisposeAsync();
        }
        if (FontModule is not null)
        {
            await FontModule.DisposeAsync();
        }
    }
    #endregion
}
