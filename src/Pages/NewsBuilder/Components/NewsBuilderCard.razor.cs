using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.NewsBuilder.Components
{
    /// <summary>
    /// One article preview in the grid view; clicking it opens the article under /latestnews.
    /// </summary>
    public partial class NewsBuilderCard : ComponentBase
    {
        [Parameter, EditorRequired]
        public NewsArticlePreviewViewModel Data { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private void OpenArticle() => NavigationManager.NavigateTo($"/latestnews/{Data.Id}");
    }
}
