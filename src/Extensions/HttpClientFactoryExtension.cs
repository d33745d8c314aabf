using System.Net.Http.Headers;

namespace ABLEWeb.Extensions
{
    public static class HttpClientFactoryExtension
    {
        /// <summary>
        /// Creates the named client with every request carrying the token in the Authorization
        /// header under the given scheme, e.g. "Bearer".
        /// </summary>
        public static HttpClient CreateAuthenticatedClient(this IHttpClientFactory httpClientFactory, string name, string scheme, string token)
        {
            HttpClient httpClient = httpClientFactory.CreateClient(name);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme, token);

            return httpClient;
        }
    }
}
