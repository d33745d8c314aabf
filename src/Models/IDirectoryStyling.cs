/*
 * Shape of a directory tile's look and listing settings, held entirely as strings: title, icon,
 * colours, type, order, filter and filter placeholder. It is internal to this assembly.
 */
namespace ABLEWeb.Models
{
    internal interface IDirectoryStyling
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
