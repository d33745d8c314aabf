/*
 * Fetches the domain configuration and an app users API key per ABLEVersion, defaulting to its
 * zero value.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Common.Models;

namespace ABLEWeb.Services
{
    public interface IAzureFunctionsService
    {
        Task<DomainConfigurationProfile> GetDomainConfigurationAsync();
        Task<string> GetAppUsersApiKeyAsync(ABLEVersion ableVersion = default);
    }
}
