/*
 * Reads an organisation's layout data from the web API: the font theme, an image URL as plain
 * text, and carousels singly, by group or all at once. Every call first takes the named HttpClient
 * for the given ABLE version, so the relative paths resolve against that version's API.
 * GetFromJsonAsync throws HttpRequestException on a non-success status and a JSON error on a body
 * it cannot read; the cancellation token is passed through to each request.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using System.Net;
using System.Net.Http.Json;

namespace ABLEWeb.Services
{
    /// <summary>
    /// Reads an organisation's layout from the web API: its font theme, named images and carousels.
    /// </summary>
    public class LayoutService : ILayoutService
    {
        private readonly IHttpClientFactory HttpClientFactory;

        public LayoutService(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        public async Task<FontTheme> GetFontAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // The null-forgiving operator only silences the compiler; a JSON null body still
            // reaches the caller as null.
            return (await CreateClient(ableVersion).GetFromJsonAsync<FontTheme>($"organisations/{organisationCode}/font", cancellationToken))!;
        }

        /// <summary>
        /// The image URL comes back as plain text.
        /// </summary>
        public async Task<string> GetImageUrlAsync(string organisationCode, string imageId, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // GetStringAsync returns the body unparsed, so the URL is the raw response text.
            return await CreateClient(ableVersion).GetStringAsync($"organisations/{organisationCode}/images/{imageId}", cancellationToken);
        }

        public async Task<IEnumerable<CarouselData>> GetCarouselGroupAsync(string organisationCode, string groupId, string roleId, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // roleId is URL-encoded as a query value; a null roleId becomes an empty value, as in
            // "?roleId=".
            return (await CreateClient(ableVersion).GetFromJsonAsync<IEnumerable<CarouselData>>($"organisations/{organisationCode}/carousels/groups/{groupId}?roleId={WebUtility.UrlEncode(roleId)}", cancellationToken))!;
        }

        public async Task<IEnumerable<CarouselData>> GetAllCarouselsAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            return (await CreateClient(ableVersion).GetFromJsonAsync<IEnumerable<CarouselData>>($"organisations/{organisationCode}/carousels", cancellationToken))!;
        }

        public async Task<CarouselData> GetCarouselAsync(string organisationCode, string carouselId, string roleId, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            return (await CreateClient(ableVersion).GetFromJsonAsync<CarouselData>($"organisations/{organisationCode}/carousels/{carouselId}?roleId={WebUtility.UrlEncode(roleId)}", cancellationToken))!;
        }

        /// <summary>
        /// The client name comes from HttpClientMetadata.WebApi.GetName for the version; the
        /// factory must have a client registered under that name.
        /// </summary>
        private HttpClient CreateClient(ABLEVersion ableVersion)
        {
            return HttpClientFactory.CreateClient(HttpClientMetadata.WebApi.GetName(ableVersion));
        }
    }
}
