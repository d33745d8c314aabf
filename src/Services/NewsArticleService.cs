/*
 * Reads news from the web API: an organisation's category names, previews of its articles filtered
 * by parent organisation and role, and one whole article by id. Each call takes the named
 * HttpClient for the ABLE version and deserialises the JSON body, throwing on a non-success status
 * or an unreadable body.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using System.Net;
using System.Net.Http.Json;

namespace ABLEWeb.Services
{
    /// <summary>
    /// Reads news categories, article previews and whole articles from the web API.
    /// </summary>
    public class NewsArticleService : INewsArticleService
    {
        private readonly IHttpClientFactory HttpClientFactory;

        public NewsArticleService(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        public async Task<IEnumerable<string>> GetNewsCategoriesAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // The null-forgiving operator does not stop a JSON null body from reaching the caller
            // as null.
            return (await CreateClient(ableVersion).GetFromJsonAsync<IEnumerable<string>>($"news/{organisationCode}/categories", cancellationToken))!;
        }

        public async Task<NewsArticle> GetNewsArticleAsync(string articleId, ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            return (await CreateClient(ableVersion).GetFromJsonAsync<NewsArticle>($"news/articles/{articleId}", cancellationToken))!;
        }

        /// <summary>
        /// A null parent code or role is sent as an empty parameter.
        /// </summary>
        public async Task<IEnumerable<NewsArticlePreview>> GetNewsArticlePreviewsAsync(string organisationCode, ABLEVersion ableVersion, string? parentOrganisationCode = null, string? role = null, CancellationToken cancellationToken = default)
        {
            // For example, a null parent code and role "Staff Member" give
            // "?parentCode=&role=Staff+Member", since UrlEncode turns null into null and a space
            // into "+".
            string httpArgs = $"?parentCode={WebUtility.UrlEncode(parentOrganisationCode)}&role={WebUtility.UrlEncode(role)}";

            return (await CreateClient(ableVersion).GetFromJsonAsync<IEnumerable<NewsArticlePreview>>($"news/{organisationCode}/articles{httpArgs}", cancellationToken))!;
        }

        private HttpClient CreateClient(ABLEVersion ableVersion)
        {
            return HttpClientFactory.CreateClient(HttpClientMetadata.WebApi.GetName(ableVersion));
        }
    }
}
