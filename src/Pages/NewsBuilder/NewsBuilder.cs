/*
 * Shows the news article previews for the current organisation at /latestnews, with filtering by
 * category and date. The constructor sets the table's column headings and a view button that opens
 * a single article. InitializeViewAsync loads the version and the organisation and role first,
 * because both fetch methods read them; it then loads categories and previews in parallel. A
 * category choice is stored and then the date filter is rerun. HandleDateFilter narrows the
 * results it is given to that stored category and publishes them as FilteredArticles.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ABLEWeb.Common;
using ABLEWeb.Common.Enums;
using AutoMapper;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using MShortt.NET.Helpers.Extensions;
using System.Linq.Expressions;

namespace ABLEWeb.Pages.NewsBuilder
{
    [Route("/latestnews")]
    public partial class NewsBuilder : FeaturePage
    {
        #region Page Load
        /// <summary>
        /// Set only by InitializeViewAsync and read by both fetch methods, so they stay null until
        /// its first step completes.
        /// </summary>
        private UserOrganisationListItem UserProfile;
        private ABLEVersion ABLEVersion;
        public NewsBuilder()
        {
            RequiredABLE3Features = new List<ABLEWeb.Enums.ABLE3Feature> { ABLEWeb.Enums.ABLE3Feature.News };

            RequiredABLE4Features = new List<ABLEWeb.Enums.ABLE4Feature> { ABLEWeb.Enums.ABLE4Feature.News };
            // Keys come from nameof, so they keep matching the view model's property names; only
            // PublishDate gets a display label, "Date".
            TableHeadings = new Dictionary<string, string>
            {
                { nameof(NewsArticlePreviewViewModel.Title), string.Empty },
                { nameof(NewsArticlePreviewViewModel.Categories), string.Empty },
                { nameof(NewsArticlePreviewViewModel.Author), string.Empty },
                { nameof(NewsArticlePreviewViewModel.PublishDate), "Date" }
            };
            // The target route is the one NewsContent serves, so each row opens that page with the
            // article's Id.
            EventCallback<NewsArticlePreviewViewModel> onViewActionClick = EventCallback.Factory.Create<NewsArticlePreviewViewModel>(this, (NewsArticlePreviewViewModel article) =>
            {
                NavigationManager.NavigateTo($"/latestnews/{article.Id}");
            });
            TableActions = new List<GridTemplateActionButton<NewsArticlePreviewViewModel>>
            {
                GridTemplateActionButton<NewsArticlePreviewViewModel>.CreateViewButton(onViewActionClick)
            };
        }

        private async Task InitializeViewAsync()
        {
            Task<ABLEVersion> ableVersionTask = AuthService.GetABLEVersionAsync();
            Task<UserOrganisationListItem> profileTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();

            // Awaiting both tasks first means the .Result reads below return values that are
            // already complete and never block.
            await Task.WhenAll(ableVersionTask, profileTask);

            ABLEVersion = ableVersionTask.Result;
            UserProfile = profileTask.Result;

            // These two calls read UserProfile and ABLEVersion, so they must wait for the previous
            // step; they do not depend on each other and run in parallel.
            await Task.WhenAll(FetchCategoriesAsync(), FetchArticlePreviewsAsync());
        }

        private async Task FetchCategoriesAsync()
        {
            var categories = (await NewsArticleService.GetNewsCategoriesAsync(UserProfile.OrganisationCode, ABLEVersion)).ToList();
            // Drops the catch-all entries case-insensitively, so "ALL" or "all categories" are
            // removed too; every other name is kept as it is.
            Categories = categories.Where(x => !x.Equals("All", StringComparison.OrdinalIgnoreCase) && !x.Equals("All Categories", StringComparison.OrdinalIgnoreCase));
        }

        private async Task FetchArticlePreviewsAsync()
        {
            // The parent organisation code from the user's claims is passed along with the
            // organisation code and role name.
            string parent = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            IEnumerable<NewsArticlePreview> articlePreviews = await NewsArticleService.GetNewsArticlePreviewsAsync(UserProfile.OrganisationCode, ABLEVersion, parent, UserProfile.Role.Name);

            // Both fields start as the same collection instance; later filtering only replaces
            // FilteredArticles, so AllArticles keeps the full list.
            AllArticles = FilteredArticles = articlePreviews.Select(x => Mapper.Map<NewsArticlePreviewViewModel>(x)).ToObservableCollection();
        }

        #endregion
        #region Events
        private async Task HandleCategoryFilterAsync(string category)
        {
            // Stored before filtering, because the category is applied afterwards in
            // HandleDateFilter.
            CategoryFilter = category;
            await DateFilterer.FilterAsync();
        }

        private void HandleDateFilter(IEnumerable<NewsArticlePreviewViewModel> filteredResults)
        {
            // A null or whitespace filter leaves the results as they are; with "Sport", only
            // articles where HasCategory("Sport") is true are kept.
            if (!string.IsNullOrWhiteSpace(CategoryFilter))
            {
                filteredResults = filteredResults.Where(x => x.HasCategory(CategoryFilter));
            }

            FilteredArticles = filteredResults.ToObservableCollection();
        }
        #endregion
        #region Injections
        [Inject] private IOrganisationService OrganisationService { get; set; }
        [Inject] private INewsArticleService NewsArticleService { get; set; }
        [Inject] private IAuthService AuthService { get; set; }
        [Inject] private IMapper Mapper { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        #endregion
    }
}
