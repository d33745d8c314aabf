/*
 * Holds the list page's state: the full and filtered article collections, the categories and
 * chosen category, the date filter component, a table-view flag, and the table settings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ABLEWeb.Models;
using ABLEWeb.Shared.Components;

namespace ABLEWeb.Pages.NewsBuilder
{
    public partial class NewsBuilder
    {
        private ICollection<NewsArticlePreviewViewModel> AllArticles;
        private ICollection<NewsArticlePreviewViewModel> FilteredArticles;

        private IEnumerable<string> Categories;
        private string CategoryFilter;

        private DateFilterer<NewsArticlePreviewViewModel> DateFilterer;

        private bool TableView;
        /// <summary>
        /// Readonly, so they can be assigned only in the NewsBuilder constructor, which fills both.
        /// </summary>
        private readonly IDictionary<string, string> TableHeadings;
        private readonly IList<GridTemplateActionButton<NewsArticlePreviewViewModel>> TableActions;
    }
}
