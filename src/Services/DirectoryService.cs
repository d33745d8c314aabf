/*
 * Fetches an organisation's directory items, its directory styling and the map of directory types
 * a role may view from the web API. It uses the unauthenticated named client for the given ABLE
 * version. Each method rejects a blank organisation code, builds a query string from the filters
 * that are set, and returns null without sending when cancellation was requested.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using MShortt.NET.Helpers;
using MShortt.NET.Helpers.Exceptions;
using ABLEWeb.Extensions;
using System.Net;
using System.Net.Http.Json;
using ABLEWeb.Models;

namespace ABLEWeb.Services
{
    public class DirectoryService : IDirectoryService
    {
        private readonly IHttpClientFactory HttpClientFactory;

        public DirectoryService(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// The route is organisations/{code}/directory. directoryType is always added, so the query
        /// string always starts with '?', and a null type is sent with no value. For example, a
        /// null type, parentCode "P1" and role "Head Teacher" give
        /// ?directoryType=&amp;parentCode=P1&amp;roleId=Head+Teacher. The role name is URL-encoded
        /// and sent under the roleId key.
        /// </summary>
        public async Task<IEnumerable<DirectoryItem>?> GetDirectoryAsync(string organisationCode, DirectoryType? directoryType, string roleName, ABLEVersion ableVersion, string? parentCode = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(organisationCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(organisationCode));
            }

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            List<string> queryStringParameters = new()
            {
                $"directoryType={directoryType}",
            };

            if (!string.IsNullOrWhiteSpace(parentCode))
            {
                queryStringParameters.Add($"parentCode={parentCode}");
            }

            if (!string.IsNullOrWhiteSpace(roleName))
            {
                queryStringParameters.Add($"roleId={WebUtility.UrlEncode(roleName)}");
            }

            string queryString = queryStringParameters.Any() ? $"?{string.Join('&', queryStringParameters)}" : string.Empty;

            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<IEnumerable<DirectoryItem>>($"organisations/{organisationCode}/directory{queryString}", cancellationToken);
        }

        /// <summary>
        /// Builds the same parameters as GetDirectoryAsync, with roleName optional. It requests
        /// organisations/{code}/directory/styling/ followed by the query, so the path keeps a slash
        /// before '?'.
        /// </summary>
        public async Task<DirectoryStyling?> GetDirectoryStylingAsync(string organisationCode, DirectoryType? directoryType, string? roleName, ABLEVersion ableVersion, string? parentCode = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(organisationCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(organisationCode));
            }

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            List<string> queryParameters = new()
            {
                $"directoryType={directoryType}"
            };

            if (!string.IsNullOrWhiteSpace(parentCode))
            {
                queryParameters.Add($"parentCode={parentCode}");
            }

            if (!string.IsNullOrWhiteSpace(roleName))
            {
                queryParameters.Add($"roleId={roleName}");
            }

            string queryString = queryParameters.Any() ? $"?{string.Join('&', queryParameters)}" : string.Empty;

            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<DirectoryStyling>($"organisations/{organisationCode}/directory/styling/{queryString}", cancellationToken);
        }

        /// <summary>
        /// Returns the API's string-to-string map of directory types the role may view. roleId is
        /// always included, so a blank role is sent as roleId= with no value. parentCode is added
        /// only when it is set.
        /// </summary>
        public async Task<IDictionary<string, string>> GetViewableDirectoriesByRoleIdAsync(string organisationCode, string roleId, ABLEVersion ableVersion, string? parentCode = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(organisationCode))
            {
                throw new NullEmptyWhiteSpaceException(nameof(organisationCode));
            }

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
            HttpClient httpClient = HttpClientFactory.CreateClient(httpClientName);
            List<string> queryParams = new()
            {
                $"roleId={roleId}"
            };

            if (!string.IsNullOrWhiteSpace(parentCode))
            {
                queryParams.Add($"parentCode={parentCode}");
            }

            string queryString = queryParams.Any() ? $"?{string.Join('&', queryParams)}" : string.Empty;

            return cancellationToken.IsCancellationRequested ? null : await httpClient.GetFromJsonAsync<IDictionary<string, string>>($"organisations/{organisationCode}/directory/viewable-types{queryString}", cancellationToken);
        }
    }
}
