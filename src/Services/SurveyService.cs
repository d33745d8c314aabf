/*
 * Fetches an organisation's surveys with their tags from the web API, optionally filtered by role,
 * and returns them newest first.
 */
using ABLEWeb.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ABLEWeb.Services
{
    public class SurveyService : ISurveyService
    {
        private readonly IHttpClientFactory HttpClientFactory;

        public SurveyService(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        public async Task<IEnumerable<Survey>> GetSurveysAsync(string organisationCode, Common.Enums.ABLEVersion ableVersion,
            string roleName = null, CancellationToken cancellationToken = default)
        {
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = this.HttpClientFactory.CreateClient(httpClientName);

            // Tags are always requested; the role is appended only when non-blank and is
            // URL-encoded, e.g. "Head Teacher" gives ?includeTags=true&role=Head+Teacher.
            string httpArgs = "?includeTags=true";
            if (!string.IsNullOrWhiteSpace(roleName))
                httpArgs += $"&role={WebUtility.UrlEncode(roleName)}";

            // A token cancelled before the request returns null instead of an empty list.
            if (cancellationToken.IsCancellationRequested)
                return null;

            var results = await httpClient.
                GetFromJsonAsync<IEnumerable<Survey>>($"surveys/{organisationCode}{httpArgs}", cancellationToken);

            // Ordered by CreatedTime, newest first.
            return results.OrderByDescending(x => x.CreatedTime);
        }
    }
}
