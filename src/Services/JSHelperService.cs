/*
 * Wraps IJSRuntime so components can call functions of the page's jsHelper script object by name,
 * plus a dynamic module import. Each method forwards its arguments, serialised as JSON, to the
 * function of the same purpose and awaits it; a script error or a missing function surfaces as a
 * JSException from the awaited call. Only GetModuleAsync and GetDefaultFontSizeAsync return a
 * value.
 */
using Microsoft.JSInterop;

namespace ABLEWeb.Services
{
    /// <summary>
    /// Calls the page script's jsHelper functions (wwwroot/js/js-helper.js).
    /// </summary>
    public class JSHelperService : IJSHelperService
    {
        private readonly IJSRuntime JSRuntime;

        public JSHelperService(IJSRuntime jsRuntime)
        {
            JSRuntime = jsRuntime;
        }

        /// <summary>
        /// InvokeVoidAsync completes when the script function returns, or when the promise it
        /// returns settles.
        /// </summary>
        public async Task GoBackAsync() => await JSRuntime.InvokeVoidAsync("jsHelper.goBack");

        public async Task RefreshAsync() => await JSRuntime.InvokeVoidAsync("jsHelper.refresh");

        public async Task ResetFormAsync(string formId) => await JSRuntime.InvokeVoidAsync("jsHelper.resetForm", formId);

        public async Task ReplaceIFrameContentAsync(string iFrameId, string contentUrl) => await JSRuntime.InvokeVoidAsync("jsHelper.replaceIFrameContent", iFrameId, contentUrl);

        /// <summary>
        /// Imports the JavaScript module at the path, relative to the app's base address.
        /// </summary>
        public async Task<IJSObjectReference> GetModuleAsync(string path) => await JSRuntime.InvokeAsync<IJSObjectReference>("import", path);

        public async Task NavigateToAbsoluteUrlAsync(string url, bool newTab) => await JSRuntime.InvokeVoidAsync("jsHelper.navigateToAbsoluteUrl", url, newTab);

        public async Task ToggleClassAsync(string elementId, string className) => await JSRuntime.InvokeVoidAsync("jsHelper.toggleClass", elementId, className);

        public async Task SetAnchorTagTargetsAsync(string parentElementId, string target) => await JSRuntime.InvokeVoidAsync("jsHelper.setAnchorTagTargets", parentElementId, target);

        /// <summary>
        /// Returns the string exactly as the script function gives it; no parsing is done here.
        /// </summary>
        public async Task<string> GetDefaultFontSizeAsync() => await JSRuntime.InvokeAsync<string>("jsHelper.getDefaultFontSize");

        /// <summary>
        /// Null bounds are sent as JavaScript null, leaving the choice of limits to the script.
        /// </summary>
        public async Task FitTextAsync(string elementId, double? minFontSizePx = null, double? maxFontSizePx = null) => await JSRuntime.InvokeVoidAsync("jsHelper.fitText", elementId, minFontSizePx, maxFontSizePx);

        /// <summary>
        /// uint keeps the duration from being negative; 400 ms is used when the caller passes none.
        /// </summary>
        public async Task SlideUpAsync(string elementId, uint durationMs = 400) => await JSRuntime.InvokeVoidAsync("jsHelper.slideUp", elementId, durationMs);

        public async Task HideAsync(string elementId) => await JSRuntime.InvokeVoidAsync("jsHelper.hide", elementId);

        /// <summary>
        /// A null subject is sent as null, not as an empty string.
        /// </summary>
        public async Task OpenEmailClientAsync(string email, string? subject = null) => await JSRuntime.InvokeVoidAsync("jsHelper.openEmailClient", email, subject);

        public async Task DownloadFileAsync(string url) => await JSRuntime.InvokeVoidAsync("jsHelper.downloadFile", url);

        public async Task ShowFullScreenAsync(string elementId, bool showControls) => await JSRuntime.InvokeVoidAsync("jsHelper.showFullScreen", elementId, showControls);
    }
}
