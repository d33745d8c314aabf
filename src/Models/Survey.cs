namespace ABLEWeb.Models
{
    /// <summary>
    /// A survey of an organisation, opened at its link.
    /// </summary>
    public class Survey
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public DateTime CreatedTime { get; set; }
        public OrganisationTag? OrganisationDetails { get; set; }
    }
}
