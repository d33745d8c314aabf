/*
 * Fetches the consolidated feed for one organisation and role from the web API client named for
 * the given ABLE version, and deserialises the JSON body into feed items. A token cancelled before
 * the request yields null and no call is made.
 */
using MShortt.NET.Helpers.Exceptions;
using ABLEWeb.Models;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ABLEWeb.Services.Feeds
{
    public class FeedsService : IFeedsService
    {
        private readonly IHttpClientFactory HttpClientFactory;

        public FeedsService(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        public async Task<IEnumerable<ConsolidatedFeedItem>> GetConsolidatedFeedAsync(string organisationCode, string roleName,
            Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // Both inputs go into the request URL, so blank values are rejected up front rather
            // than producing a malformed path or query.
            if (string.IsNullOrWhiteSpace(organisationCode))
                throw new NullEmptyWhiteSpaceException(nameof(organisationCode));
            if (string.IsNullOrWhiteSpace(roleName))
                throw new NullEmptyWhiteSpaceException(nameof(roleName));

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = this.HttpClientFactory.CreateClient(httpClientName);

            // Encoded because the role is a query value: "Head Teacher" becomes "Head+Teacher".
            // The organisation code goes into the path unencoded.
            string encodedRoleName = WebUtility.UrlEncode(roleName);

            if (cancellationToken.IsCancellationRequested)
                return null;

            var results = await httpClient
                .GetFromJsonAsync<IEnumerable<ConsolidatedFeedItem>>
                ($"feeds/consolidated/{organisationCode}?roleName={encodedRoleName}", cancellationToken);

            return results;
        }
    }
}
