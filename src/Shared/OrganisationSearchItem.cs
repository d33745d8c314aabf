/*
 * Search result entry that copies an organisation's code and name and pairs them with the ABLE
 * version it belongs to.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;


namespace ABLEWeb.Shared;

public class OrganisationSearchItem
{
    public string Code { get; set; }
    public string Name { get; set; }
    public ABLEVersion ABLEVersion { get; set; }

    public OrganisationSearchItem(OrganisationIdentifiers organisationIdentifiers, ABLEVersion ableVersion)
    {
        Code = organisationIdentifiers.Code;
        Name = organisationIdentifiers.Name;
        ABLEVersion = ableVersion;
        
    }
}
