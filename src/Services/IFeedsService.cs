/*
 * Fetches one consolidated feed for an organisation, a role name and an ABLEVersion.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services
{
    public interface IFeedsService
    {
        Task<IEnumerable<ConsolidatedFeedItem>> GetConsolidatedFeedAsync(string organisationCode, string roleName, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    }
}
