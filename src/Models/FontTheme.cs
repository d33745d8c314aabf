namespace ABLEWeb.Models
{
    /// <summary>
    /// The font faces an organisation's pages are shown in.
    /// </summary>
    public class FontTheme
    {
        public IEnumerable<FontFace> Faces { get; set; }
    }

    /// <summary>
    /// One downloadable face of a font family, e.g. style "Italic", weight 700.
    /// </summary>
    public class FontFace
    {
        public string FamilyName { get; set; }
        public string FileUrl { get; set; }
        public string? Style { get; set; }
        public int Weight { get; set; }
    }
}
