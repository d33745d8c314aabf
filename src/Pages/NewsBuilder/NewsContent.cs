/*
 * Shows a single news article at /latestnews/{ArticleId}. It checks that an ID is present, reads
 * the version from AuthService, and then fetches the article for that ID and version.
 */
using Microsoft.AspNetCore.Components;
using ABLEWeb.Common;
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;

namespace ABLEWeb.Pages.NewsBuilder
{
    [Route("/latestnews/{ArticleId}")]
    public partial class NewsContent : FeaturePage
    {
        [Parameter] public string ArticleId { get; set; }

        /// <summary>
        /// Stays null until InitializeViewAsync finishes the fetch.
        /// </summary>
        private Models.NewsArticle Article { get; set; }

        public NewsContent()
        {
            RequiredABLE3Features = new List<ABLEWeb.Enums.ABLE3Feature> {
                ABLEWeb.Enums.ABLE3Feature.News };

            RequiredABLE4Features = new List<ABLEWeb.Enums.ABLE4Feature> {
                ABLEWeb.Enums.ABLE4Feature.News };

        }

        private async Task InitializeViewAsync()
        {
            // Validate incoming arguments
            if (string.IsNullOrWhiteSpace(ArticleId))
            {
                // An empty or whitespace ID stops here, before any service call is made.
                throw new InvalidOperationException("Article ID not provided.");
            }

            // The version is passed with the ID so the article is fetched for this version.
            ABLEVersion ableVersion = await AuthService.GetABLEVersionAsync();

            // Call Service methods
            Article = await NewsArticleService.GetNewsArticleAsync(ArticleId, ableVersion);
        }

        #region Injections
        [Inject] private IAuthService AuthService { get; set; }
        [Inject] private INewsArticleService NewsArticleService { get; set; }
        [Inject] private IJSHelperService JavaScriptHelperService { get; set; }
        #endregion
    }
}
