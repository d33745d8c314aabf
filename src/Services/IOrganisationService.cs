/*
 * Declares asynchronous operations for working with an organisation-and-role pairing and for
 * looking up organisations, roles, hierarchy identifiers and countries. The management methods
 * take an OrganisationManagementDto or no argument, while most lookups are keyed by an
 * organisation code and an ABLEVersion. Every method ends with an optional CancellationToken.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services;

public interface IOrganisationService
{
    #region Organisation Management

    /// <summary>
    /// Takes both an organisation code and an ABLEVersion, and returns only a yes or no answer.
    /// </summary>
    Task<bool> StandaloneOrganisationAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    /// <summary>
    /// Has no organisation or role parameter, so the pairing it checks has to come from state the
    /// implementation holds.
    /// </summary>
    Task<bool> OrganisationAndRoleActiveAsync(CancellationToken cancellationToken = default);
    Task<UserOrganisationListItem> AddOrganisationAndRoleAsync(OrganisationManagementDto data, CancellationToken cancellationToken = default);
    Task RemoveOrganisationAndRoleAsync(OrganisationManagementDto data, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns nothing; the selected pairing is read back through
    /// GetCurrentOrganisationAndRoleAsync.
    /// </summary>
    Task SetCurrentOrganisationAndRoleAsync(OrganisationManagementDto data, CancellationToken cancellationToken = default);
    Task<UserOrganisationListItem> GetCurrentOrganisationAndRoleAsync(CancellationToken cancellationToken = default);

    #endregion

    #region Organisations

    /// <summary>
    /// Takes no ABLEVersion, unlike the organisation lookups below it, and returns only names where
    /// GetRolesAsync returns Role models.
    /// </summary>
    Task<IEnumerable<string>> GetRoleNamesAsync(string organisationCode, CancellationToken cancellationToken = default);
    Task<IEnumerable<Role>> GetRolesAsync(string organisationCode, CancellationToken cancellationToken = default);
    Task<Organisation> GetOrganisationAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    Task<IEnumerable<OrganisationIdentifiers>> GetParentOrganisationIdentifiersAsync(ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    /// <summary>
    /// Two flags decide whether the parent organisation and authority organisations are included
    /// alongside the children.
    /// </summary>
    Task<IEnumerable<ChildOrganisationIdentifiers>> GetChildOrganisationIdentifiersAsync(string
        parentOrganisationCode, bool includeParentOrganisation, bool includeAuthorityOrganisations, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    Task<Country> GetCountryAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);

    #endregion

}
