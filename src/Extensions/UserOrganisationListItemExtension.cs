using ABLEWeb.Models;

namespace ABLEWeb.Extensions
{
    public static class UserOrganisationListItemExtension
    {
        /// <summary>
        /// Finds the pairing with the same organisation code and PIN code as the data, or null.
        /// </summary>
        public static UserOrganisationListItem? GetMatchingOrDefault(this IEnumerable<UserOrganisationListItem> items, OrganisationManagementDto data)
        {
            return items.FirstOrDefault(x => x.OrganisationCode == data.OrganisationCode && x.PinCode == data.PinCode);
        }
    }
}
