using System.ComponentModel.DataAnnotations;

namespace ABLEWeb.Models
{
    /// <summary>
    /// An organisation with the links the web app shows for it.
    /// </summary>
    public class Organisation
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string? WebAppImageUrl { get; set; }
        public string? WebsiteUrl { get; set; }
        public string? PoliciesUrl { get; set; }
        public string? CalendarUrl { get; set; }
        public string? TeachHubUrl { get; set; }
    }

    /// <summary>
    /// An organisation's code and name, as listed in the organisation dropdowns.
    /// </summary>
    public class OrganisationIdentifiers
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsPublic { get; set; }
    }

    /// <summary>
    /// The identifiers of an organisation under a parent organisation.
    /// </summary>
    public class ChildOrganisationIdentifiers : OrganisationIdentifiers
    {
    }

    /// <summary>  
    /// Data Transfer Object (DTO) - Organisation-Role Management (to ABLE (v3/v4) Services).
    /// </summary>
    public class OrganisationManagementDto
    {
        public OrganisationManagementDto()
        {
        }

        public OrganisationManagementDto(UserOrganisationListItem pairing)
        {
            OrganisationCode = pairing.OrganisationCode;
            PinCode = pairing.PinCode;
        }

        /// <summary>  
        /// Organisation code.  
        /// </summary>  
        /// <value>The organisation code.</value>  
        [Required]
        public string OrganisationCode { get; set; }

        /// <summary>  
        /// PIN code of the organisation-role pairing.  
        /// </summary>  
        /// <value>The PIN code.</value>  
        [Required]
        [MaxLength(4)]
        public string? PinCode { get; set; }
    }

    /// <summary>
    /// The organisation a news article or survey comes from, shown as a tag.
    /// </summary>
    public class OrganisationTag
    {
        public string Name { get; set; }
        public string? Thumbnail { get; set; }
        public string? Colour { get; set; }
    }
}
