/*
 * Reads and marks push notifications through the web API for the logged-in user, using an
 * authenticated client built from the auth service's tokens. Both operations first reject ABLE
 * versions without an unread-notifications system. Unread previews are deserialised with the ABLE
 * 4 model and ordered newest first. When OrganisationService has a current selection, they are
 * also narrowed to that role.
 */
using ABLEWeb.Common.Extensions;
using ABLEWeb.Extensions;
using ABLEWeb.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ABLEWeb.Services
{
    public class PushNotificationService : IPushNotificationService
    {
        private IHttpClientFactory HttpClientFactory;
        private readonly IAuthService AuthService;

        private readonly IOrganisationService OrganisationService;

        public PushNotificationService(IAuthService authService, IOrganisationService organisationService, IHttpClientFactory httpClientFactory)
        {
            this.AuthService = authService;

            HttpClientFactory = httpClientFactory;

            this.OrganisationService = organisationService;
        }

        public async Task MarkPushNotificationsReadAsync(MarkPushNotificationsReadDto dto, CancellationToken cancellationToken = default)
        {
            var ableVersion = await this.AuthService.GetABLEVersionAsync(cancellationToken);

            // The version check comes before token retrieval, so unsupported versions fail without
            // touching auth tokens.
            if (!ableVersion.HasUnreadNotificationsSystem())
                throw new Common.Exceptions.UnreadNotificationsSystemNotSupportedException(ableVersion);

            var authTokens = await this.AuthService.GetTokensAsync(cancellationToken);

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, authTokens.AccessToken);

            await httpClient.PatchAsJsonAsync("pushnotifications/seen", dto, cancellationToken);
        }

        public async Task<IEnumerable<PushNotificationPreview>> GetUnreadPushNotificationsAsync(CancellationToken cancellationToken = default)
        {
            var ableVersion = await this.AuthService.GetABLEVersionAsync(cancellationToken);
            if (!ableVersion.HasUnreadNotificationsSystem())
                throw new Common.Exceptions.UnreadNotificationsSystemNotSupportedException(ableVersion);

            var authTokens = await this.AuthService.GetTokensAsync(cancellationToken);

            // A null selection yields a null role name, which disables the role filter below.
            var currentOrgAndRole = await OrganisationService.GetCurrentOrganisationAndRoleAsync(cancellationToken: default);
            var currentRole = currentOrgAndRole?.Role.Name;

            string httpClientName = HttpClientMetadata.WebApi.GetName(ableVersion);

            var httpClient = HttpClientFactory.CreateAuthenticatedClient(httpClientName, HttpClientMetadata.WebApi.AuthorizationScheme, authTokens.AccessToken);

            var httpArgs = "pushnotifications/unseen" +
                "?idsOnly=false";

            IEnumerable<PushNotificationPreview> result = null;

            // Only ABLE 4 has a response model here; any other version that passes the support
            // check throws instead of returning.
            if (ableVersion == Common.Enums.ABLEVersion.ABLE4)
            {
                result = await httpClient.GetFromJsonAsync<IEnumerable<ABLE4PushNotificationPreview>>(httpArgs, cancellationToken);
            }
            else
            {
                throw new InvalidOperationException($"HTTP response deserialization currently not implemented for {ableVersion}.");
            }

            //Filter to only those that have been assigned to current role
            if (!string.IsNullOrWhiteSpace(currentRole))
            {
                // Role matching is case-insensitive, so a selected role "teacher" keeps a
                // notification whose roles include "Teacher"; notifications without the role are
                // dropped.
                result = result
                    .Where(x => x.GetRoles()
                        .Contains(currentRole, StringComparer.OrdinalIgnoreCase));
            }

            // Newest first by processed time.
            return result.OrderByDescending(x => x.ProcessedTime);
        }
    }
}
