namespace ABLEWeb.Models
{
    /// <summary>
    /// A news article; Content is the URL of the article page shown in a frame.
    /// </summary>
    public class NewsArticle
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public DateTime PublishDate { get; set; }
        public IEnumerable<string>? Categories { get; set; }
        public IEnumerable<File>? Files { get; set; }
        public string Content { get; set; }
        public OrganisationTag? OrganisationDetails { get; set; }
    }

    /// <summary>
    /// A news article as listed on the Latest News page.
    /// </summary>
    public class NewsArticlePreview
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public IEnumerable<string>? Categories { get; set; }
        public string Author { get; set; }
        public DateTime PublishDate { get; set; }
    }

    /// <summary>
    /// View Model - News Article Preview (a row of the Latest News grid).
    /// </summary>
    public class NewsArticlePreviewViewModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public IEnumerable<string>? Categories { get; set; }
        public string Author { get; set; }
        public DateTime PublishDate { get; set; }

        /// <summary>
        /// Categories match ignoring case.
        /// </summary>
        public bool HasCategory(string category)
        {
            return Categories?.Contains(category, StringComparer.OrdinalIgnoreCase) ?? false;
        }
    }

    /// <summary>
    /// A file attached to a news article.
    /// </summary>
    public class File
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
