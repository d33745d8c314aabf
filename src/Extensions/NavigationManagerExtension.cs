using ABLEWeb.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace ABLEWeb.Extensions
{
    public static class NavigationManagerExtension
    {
        /// <summary>
        /// Opens the URL inside the app's External page: the URL goes in the path as base 64 URL
        /// text and the title, when given, in the "t" query parameter.
        /// </summary>
        public static void NavigateToIFrame(this NavigationManager navigationManager, string url, string? title)
        {
            string uri = $"external/{WebEncoders.Base64UrlEncode(External.UrlEncoding.GetBytes(url))}";

            if (!string.IsNullOrWhiteSpace(title))
            {
                uri = QueryHelpers.AddQueryString(uri, External.TitleQueryParameter, title);
            }

            navigationManager.NavigateTo(uri);
        }
    }
}
