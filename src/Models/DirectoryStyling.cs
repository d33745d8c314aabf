namespace ABLEWeb.Models
{
    /// <summary>
    /// How a directory is presented: its tile, and which item property orders and filters it.
    /// </summary>
    public class DirectoryStyling : IDirectoryStyling
    {
        public string OrganisationCode { get; set; }
        public string TileId { get; set; }
        public string Title { get; set; }
        public string IconImage { get; set; }
        public string BackgroundColor { get; set; }
        public string TextColor { get; set; }
        public string Type { get; set; }
        public string OrderBy { get; set; }
        public string FilterBy { get; set; }
        public string FilterPlaceholder { get; set; }
    }
}
