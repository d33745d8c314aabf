/*
 * Manages the user's organisation memberships and current organisation-role selection, and reads
 * organisation metadata from the web API. Membership changes post to an authenticated client, then
 * write the returned organisation list back into the auth service's Organisations claim. The
 * current selection lives in session storage under one key and is re-resolved against that claim
 * when read. Role lists are cached per organisation code in session storage. The named HTTP client
 * for each call is chosen by ABLE version, taken either from the caller or from the auth service.
 */
using ABLEWeb.Common.Extensions;
using ABLEWeb.Enums;
using ABLEWeb.Events;
using ABLEWeb.Exceptions;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using Blazored.SessionStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ABLEWeb.Services
{
    public class OrganisationService : IOrganisationService
    {
        /// <summary>
        /// Session key holding the selected organisation-role pairing;
        /// OrganisationAndRoleActiveAsync reports only whether this key is present.
        /// </summary>
        private const string CurrentOrganisationAndRoleStorageKey = "currentRole";

        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ISessionStorageService SessionStorageService;
        private readonly IAuthService AuthService;

        public OrganisationService(IHttpClientFactory httpClientFactory, ISessionStorageService sessionStorageService, IAuthService authService)
        {
            HttpClientFactory = httpClientFactory;
            SessionStorageService = sessionStorageService;
            this.AuthService = authService;
        }

        public async Task<bool> StandaloneOrganisationAsync(string organisationCode, Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // Versions without an organisation hierarchy answer false without making a request.
            if (!ableVersion.HasOrganisationHierarchySystem())
                return false;

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            if (cancellationToken.IsCancellationRequested)
                return false;

            // The body is text such as "true" or "False", parsed by Convert.ToBoolean, which
            // throws FormatException for other text; a token cancelled during the call turns the
            // answer into false.
            var response = await httpClient.GetStringAsync($"organisations/{organisationCode}/standalone");

            return !cancellationToken.IsCancellationRequested && Convert.ToBoolean(response);
        }

        /// <summary>
        /// Only checks that the key exists; it does not validate the stored pairing against the
        /// user's claims.
        /// </summary>
        public async Task<bool> OrganisationAndRoleActiveAsync(CancellationToken cancellationToken = default)
            => await this.SessionStorageService.ContainKeyAsync(CurrentOrganisationAndRoleStorageKey, cancellationToken);

        public async Task<UserOrganisationListItem> AddOrganisationAndRoleAsync(OrganisationManagementDto data, CancellationToken cancellationToken = default)
        {
            // Tokens equal to their default value mean no login; when the token is cancelled the
            // check is skipped, so cancellation never surfaces as NoLoginException.
            var authTokens = await this.AuthService.GetTokensAsync(cancellationToken);
            if (!cancellationToken.IsCancellationRequested && authTokens.Equals(default))
                throw new NoLoginException();

            var ableVersion = await this.AuthService.GetABLEVersionAsync(cancellationToken);

            string currentUserId = await this.AuthService.GetClaimAsync<string>(x => x.Id, cancellationToken);

            // Stays at its default value when the token is cancelled before the request is sent.
            var result = default(UserOrganisationListItem);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            if (!cancellationToken.IsCancellationRequested)
            {
                var httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, authTokens.AccessToken);

                // A failed status never reaches the read: the client's handler throws an
                // HttpResponseException for it.
                var response = await httpClient.PostAsJsonAsync($"appuser/addschool/{currentUserId}", data);

                var userRetrievalDto = await response.Content.ReadFromJsonAsync<UserRetrievalDto>();

                // Picks the newly added entry from the server's full list by matching both pin
                // code and organisation code; First throws InvalidOperationException if the
                // response has no such entry.
                result = userRetrievalDto.User.Organisations.First(x => x.PinCode == data.PinCode && x.OrganisationCode == data.OrganisationCode);

                // The whole returned list replaces the Organisations claim, so later
                // GetMatchingOrDefault lookups in the set and get methods see the addition.
                await this.AuthService.SetClaimAsync(x => x.Organisations, userRetrievalDto.User.Organisations);
            }

            return result;
        }

        public async Task RemoveOrganisationAndRoleAsync(OrganisationManagementDto data, CancellationToken cancellationToken = default)
        {
            var authTokens = await this.AuthService.GetTokensAsync(cancellationToken);
            if (!cancellationToken.IsCancellationRequested && authTokens.Equals(default))
                throw new NoLoginException();

            var ableVersion = await this.AuthService.GetABLEVersionAsync(cancellationToken);

            string currentUserId = await this.AuthService.GetClaimAsync<string>(x => x.Id, cancellationToken);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            if (!cancellationToken.IsCancellationRequested)
            {
                var httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, authTokens.AccessToken);

                var response = await httpClient.PostAsJsonAsync($"appuser/removeschool/{currentUserId}", data);

                var userRetrievalDto = await response.Content.ReadFromJsonAsync<UserRetrievalDto>();

                // Same login check and claim refresh as AddOrganisationAndRoleAsync; once the
                // server's list replaces the claim, a removed pairing stops resolving in
                // GetCurrentOrganisationAndRoleAsync even if it is still stored in session.
                await this.AuthService.SetClaimAsync(x => x.Organisations, userRetrievalDto.User.Organisations);
            }
        }

        public async Task SetCurrentOrganisationAndRoleAsync(OrganisationManagementDto data, CancellationToken cancellationToken = default)
        {
            // The pairing is checked against the user's Organisations claim before it is stored; a
            // token cancelled at that point skips both the check and the write.
            if (!await this.AuthService.LoggedInAsync())
                throw new NoLoginException();

            var organisations = await this.AuthService.GetClaimAsync<List<UserOrganisationListItem>>(x => x.Organisations, cancellationToken);

            if (!cancellationToken.IsCancellationRequested && organisations.GetMatchingOrDefault(data) is null)
                throw new InvalidOperationException("User does not have the specified organisation-role pairing.");

            if (!cancellationToken.IsCancellationRequested)
            {
                await this.SessionStorageService.SetItemAsync(CurrentOrganisationAndRoleStorageKey, data, cancellationToken);

                // Raised after the write, so handlers reading the current selection get the new
                // pairing.
                UserEvent.RaiseUserProfileChanged(this);
            }
        }

        public async Task<UserOrganisationListItem> GetCurrentOrganisationAndRoleAsync(CancellationToken cancellationToken = default)
        {
            if (!await this.AuthService.LoggedInAsync())
                throw new NoLoginException();

            var result = default(UserOrganisationListItem);

            // The stored value is only a lookup key: the returned item comes from the current
            // claims, so the result is null when nothing is stored, when cancelled, or when the
            // pairing no longer exists in the claims.
            var storedData = await this.SessionStorageService
                .GetItemAsync<OrganisationManagementDto>(CurrentOrganisationAndRoleStorageKey, cancellationToken);

            if (storedData is not null)
            {
                List<UserOrganisationListItem> organisations = cancellationToken.IsCancellationRequested
                    ? null
                    : await this.AuthService.GetClaimAsync<List<UserOrganisationListItem>>(x => x.Organisations, cancellationToken);

                result = organisations?.GetMatchingOrDefault(storedData);
            }

            return result;
        }

        /// <summary>
        /// Role names sorted with the default string comparer, taken from the cached or fetched
        /// roles; null when the roles are null, as when cancelled.
        /// </summary>
        public async Task<IEnumerable<string>> GetRoleNamesAsync(string organisationCode, CancellationToken cancellationToken = default)
        {
            return (await this.GetRolesAsync(organisationCode, cancellationToken))
                ?.Select(x => x.Name).OrderBy(x => x);
        }

        public async Task<IEnumerable<Role>> GetRolesAsync(string organisationCode, CancellationToken cancellationToken = default)
        {
            // One cache entry per organisation, e.g. code "ABC" uses key "cachedRoles-ABC";
            // nothing in this class expires or removes these entries.
            string storageKey = $"cachedRoles-{organisationCode}";

            // A cache hit returns without consulting the ABLE version or the network.
            if (await this.SessionStorageService.ContainKeyAsync(storageKey, cancellationToken))
                return await this.SessionStorageService.GetItemAsync<IEnumerable<Role>>(storageKey, cancellationToken);

            //If not in cache then retrieve from API

            var ableVersion = await AuthService.GetABLEVersionAsync(cancellationToken);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            if (cancellationToken.IsCancellationRequested)
                return null;

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            // Fetched with an unauthenticated client; the result is cached only when the token was
            // not cancelled, but it is returned either way.
            var roles = await httpClient.GetFromJsonAsync<IEnumerable<Role>>($"organisations/roles/{organisationCode}", cancellationToken);

            //Store in cache
            if (!cancellationToken.IsCancellationRequested)
                await this.SessionStorageService.SetItemAsync(storageKey, roles, cancellationToken);

            return roles;
        }

        public async Task<Organisation> GetOrganisationAsync(string organisationCode, Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            // Returns null without a request when already cancelled; otherwise the body is
            // deserialised straight into an Organisation.
            if (cancellationToken.IsCancellationRequested)
                return null;

            return await httpClient.GetFromJsonAsync<Organisation>($"organisations/{organisationCode}", cancellationToken);
        }

        public async Task<IEnumerable<OrganisationIdentifiers>> GetParentOrganisationIdentifiersAsync(Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            //Retrieve from API

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            // The token goes to the request itself rather than to an early return; a null body
            // passes through as null because both the ABLE 3 marking loop and the sort guard
            // against it.
            var parentIdentifiers = await httpClient
                .GetFromJsonAsync<IEnumerable<OrganisationIdentifiers>>($"organisations/parents?feature={WebApiFeature.WebApp}", cancellationToken);

            //ABLE 3 does not have authority organisations, so they need to be marked as public
            if (!cancellationToken.IsCancellationRequested && ableVersion == Common.Enums.ABLEVersion.ABLE3 && parentIdentifiers is not null)
            {
                foreach (var item in parentIdentifiers)
                    item.IsPublic = true;
            }

            return parentIdentifiers?.OrderBy(x => x.Name);
        }

        public async Task<IEnumerable<ChildOrganisationIdentifiers>> GetChildOrganisationIdentifiersAsync(string parentOrganisationCode, bool includeParentOrganisation,
            bool includeAuthorityOrganisations, Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // Versions without a hierarchy throw here, whereas StandaloneOrganisationAsync answers
            // false for them.
            if (!ableVersion.HasOrganisationHierarchySystem())
                throw new Common.Exceptions.HierarchySystemUnsupportedException(ableVersion);

            // Booleans interpolate as "True" or "False"; for example, parent true and authority
            // false give includeParentOrgs=True&includeAuthorityOrgs=False, and suspended
            // organisations are always excluded.
            var httpArgs = $"?feature={WebApiFeature.WebApp}" +
                $"&includeParentOrgs={includeParentOrganisation}" +
                $"&includeAuthorityOrgs={includeAuthorityOrganisations}" +
                "&includeSuspended=false";

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            if (cancellationToken.IsCancellationRequested)
                return null;

            var orgIdentifiers = await httpClient
                    .GetFromJsonAsync<IEnumerable<ChildOrganisationIdentifiers>>($"organisations/metadata/{parentOrganisationCode}" + httpArgs, cancellationToken);

            return orgIdentifiers.OrderBy(x => x.Name);
        }

        public async Task<Country> GetCountryAsync(string organisationCode, Common.Enums.ABLEVersion ableVersion, CancellationToken cancellationToken = default)
        {
            // ABLE 3 is rejected before any request because it has no regional information.
            if (ableVersion == Common.Enums.ABLEVersion.ABLE3)
                throw new Common.Exceptions.ABLESystemUnsupportedException(ableVersion, $"{ableVersion} does not support regional information.");

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateClient(httpClientName);

            string response = cancellationToken.IsCancellationRequested
                ? null
                : await httpClient.GetStringAsync($"organisations/{organisationCode}/country", cancellationToken);

            // The response text is parsed case-sensitively as a Country member name or numeric
            // value.
            return Enum.Parse<Country>(response);
        }
    }
}
