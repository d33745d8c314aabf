/*
 * Lists an organisation's features, with one method and one enum for each ABLE version. It also
 * checks for TeachHub; that check takes the version as a parameter and accepts an optional roleId.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;

namespace ABLEWeb.Services
{
    public interface IFeatureService
    {
        Task<IEnumerable<ABLE3Feature>> GetABLE3OrganisationFeaturesAsync(string organisationCode, CancellationToken cancellationToken = default);
        Task<IEnumerable<ABLE4Feature>> GetABLE4OrganisationFeaturesAsync(string organisationCode, CancellationToken cancellationToken = default);
        Task<bool> HasTeachHubAsync(ABLEVersion ableVersion, string organisationCode, string roleId = null, CancellationToken cancellationToken = default);
    }
}
