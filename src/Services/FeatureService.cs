using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using Blazored.SessionStorage;
using MShortt.NET.Helpers;
using System.Net.Http.Json;

namespace ABLEWeb.Services
{
    /// <summary>
    /// Finds which integrations an organisation has enabled. Results are cached in browser session
    /// storage, keyed by ABLE version and organisation code.
    /// </summary>
    public class FeatureService : IFeatureService
    {
        #region fields

        private readonly IAuthService AuthService;
        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ISessionStorageService SessionStorageService;

        #endregion

        public FeatureService(IAuthService authService, IHttpClientFactory httpClientFactory, ISessionStorageService sessionStorageService)
        {
            AuthService = authService;
            HttpClientFactory = httpClientFactory;
            SessionStorageService = sessionStorageService;
        }

        #region methods

        /// <summary>
        /// Gets the features that are enabled for users in the organisation with the specified code.
        /// </summary>
        /// <param name="organisationCode">The code of the organisation to get features for.</param>
        /// <param name="cancellationToken">The cancellation token to use for the operation.</param>
        /// <returns>Returns the features that are enabled for users in the organisation with the specified code.</returns>
        /// <exception cref="NoLoginException">The user is not currently signed in.</exception>
        public async Task<IEnumerable<ABLE3Feature>?> GetABLE3OrganisationFeaturesAsync(string organisationCode, CancellationToken cancellationToken = default)
        {
            // The version is part of the key, so cached ABLE 3 and ABLE 4 feature lists for one
            // organisation do not collide. For example, the key might be "features-ABLE3-ORG1".
            string browserStorageKey = $"features-{ABLEVersion.ABLE3}-{organisationCode}";

            // A cache hit returns before the sign-in check, so cached features are served even
            // without tokens for the rest of the session.
            if (await SessionStorageService.ContainKeyAsync(browserStorageKey))
            {
                return await SessionStorageService.GetItemAsync<IEnumerable<ABLE3Feature>>(browserStorageKey);
            }

            AuthTokens tokens = await AuthService.GetTokensAsync(cancellationToken);

            if (tokens.Equals(default(AuthTokens)))
            {
                throw new NoLoginException();
            }

            string httpClientName = HttpClientMetadata.WebApi.GetName(ABLEVersion.ABLE3);
            HttpClient httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, tokens.AccessToken);
            IEnumerable<ABLE3Feature>? features = null;

            if (!cancellationToken.IsCancellationRequested)
            {
                // The request takes no cancellation token, so it runs to the end once started.
                IEnumerable<ABLE3FeatureConfiguration>? featureConfigurations = await httpClient.GetFromJsonAsync<IEnumerable<ABLE3FeatureConfiguration>>($"organisations/{organisationCode}/integrations");
                // Only enabled configurations are kept, reduced to their feature type. A null
                // response gives null.
                features = featureConfigurations?.Where(x => x.Enabled).Select(x => x.Type);
                // The result is stored even when null or empty, so later calls take the cache path
                // and skip the request for the rest of the session.
                await SessionStorageService.SetItemAsync(browserStorageKey, features);
            }

            return features;
        }

        /// <summary>
        /// Gets the features that are enabled for users in the organisation with the specified code.
        /// </summary>
        /// <param name="organisationCode">The code of the organisation to get features for.</param>
        /// <param name="cancellationToken">The cancellation token to use for the operation.</param>
        /// <returns>Returns the features that are enabled for users in the organisation with the specified code.</returns>
        /// <exception cref="NoLoginException">The user is not currently signed in.</exception>
        public async Task<IEnumerable<ABLE4Feature>?> GetABLE4OrganisationFeaturesAsync(string organisationCode, CancellationToken cancellationToken = default)
        {
            string browserStorageKey = $"features-{ABLEVersion.ABLE4}-{organisationCode}";

            if (await SessionStorageService.ContainKeyAsync(browserStorageKey))
            {
                return await SessionStorageService.GetItemAsync<IEnumerable<ABLE4Feature>>(browserStorageKey);
            }

            AuthTokens tokens = await AuthService.GetTokensAsync(cancellationToken);

            if (tokens.Equals(default(AuthTokens)))
            {
                throw new NoLoginException();
            }

            string httpClientName = HttpClientMetadata.WebApi.GetName(ABLEVersion.ABLE4);
            HttpClient httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, tokens.AccessToken);
            IEnumerable<ABLE4Feature>? features = null;

            if (!cancellationToken.IsCancellationRequested)
            {
                IEnumerable<ABLE4FeatureConfiguration>? featureConfigurations = await httpClient.GetFromJsonAsync<IEnumerable<ABLE4FeatureConfiguration>>($"organisations/{organisationCode}/integrations");
                features = featureConfigurations?.Where(x => x.Enabled).Select(x => x.Type);
                await SessionStorageService.SetItemAsync(browserStorageKey, features);
            }

            return features;
        }

        /// <summary>
        /// Only ABLE 4 organisations can have the hub. Every other version returns false without a
        /// request.
        /// </summary>
        public async Task<bool> HasTeachHubAsync(ABLEVersion ableVersion, string organisationCode, string? roleId = null, CancellationToken cancellationToken = default)
        {
            if (ableVersion == ABLEVersion.ABLE4)
            {
                string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);
                // A null roleId is sent as an empty "roleId=". The call needs no token.
                string? response = await (await HttpClientFactory.CreateClient(httpClientName).GetAsync($"organisations/{organisationCode}/teach-hub-enabled?roleId={roleId}", cancellationToken))?.Content.ReadAsStringAsync(cancellationToken);
                // Convert.ToBoolean accepts only "True" or "False" in any case and throws on any
                // other body. A null body gives false.
                return !cancellationToken.IsCancellationRequested && Convert.ToBoolean(response);
            }

            return false;
        }

        #endregion
    }
}
