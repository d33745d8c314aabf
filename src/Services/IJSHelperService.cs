/*
 * Wraps browser-side JavaScript calls through JSInterop: navigation, form and iframe changes,
 * class toggles, text fitting, animations, email and downloads, full-screen display, and loading
 * JavaScript modules.
 */
using Microsoft.JSInterop;

namespace ABLEWeb.Services
{
    public interface IJSHelperService
    {
        Task GoBackAsync();
        Task RefreshAsync();
        Task ResetFormAsync(string formId);
        Task ReplaceIFrameContentAsync(string iFrameId, string contentUrl);
        /// <summary>
        /// The returned IJSObjectReference is IAsyncDisposable; disposing it releases the module
        /// reference.
        /// </summary>
        Task<IJSObjectReference> GetModuleAsync(string path);
        Task NavigateToAbsoluteUrlAsync(string url, bool newTab);
        Task ToggleClassAsync(string elementId, string className);
        Task SetAnchorTagTargetsAsync(string parentElementId, string target);
        Task<string> GetDefaultFontSizeAsync();
        Task FitTextAsync(string elementId, double? minFontSizePx = null, double? maxFontSizePx = null);
        /// <summary>
        /// The slide lasts 400 milliseconds unless another duration is given.
        /// </summary>
        Task SlideUpAsync(string elementId, uint durationMs = 400);
        Task HideAsync(string elementId);
        Task OpenEmailClientAsync(string email, string subject = null);
        Task DownloadFileAsync(string url);
        Task ShowFullScreenAsync(string elementId, bool showControls);
    }
}
