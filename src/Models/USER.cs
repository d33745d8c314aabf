using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    /// <summary>
    /// The signed-in app user; each public property is kept as a claim in session storage.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string DomainParentOrganisationCode { get; set; }
        public DateTime CreatedTime { get; set; }
        public List<UserOrganisationListItem> Organisations { get; set; }

        /// <summary>
        /// The first word of a full name, e.g. "Jo" from "Jo Bloggs".
        /// </summary>
        public static string GetFirstName(string fullName)
        {
            return fullName.Trim().Split(' ')[0];
        }
    }

    /// <summary>
    /// Data Transfer Object (DTO) - User Retrieval (Reply from ABLE (v3/v4) Services).
    /// </summary>
    public class UserRetrievalDto
    {
        /// <summary>  
        /// App user.  
        /// </summary>  
        /// <value>The user.</value>  
        [JsonPropertyName("appUser")]
        public User User { get; set; }
    }

    /// <summary>
    /// One organisation-role pairing of the user, joined with the organisation's PIN code.
    /// </summary>
    public class UserOrganisationListItem
    {
        public string OrganisationCode { get; set; }
        public string PinCode { get; set; }
        public string Name { get; set; }
        public string? ImageUrl { get; set; }
        public Role Role { get; set; }
    }

    /// <summary>
    /// A role in an organisation; a non-blank RssFeedName enables Online Safety News.
    /// </summary>
    public class Role
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string? RssFeedName { get; set; }
    }
}
