/*
 * Reads news for an ABLEVersion: an organisation's categories, one article by id, and article
 * previews. The previews also take an optional parent organisation code and role.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services
{
    public interface INewsArticleService
    {
        Task<IEnumerable<string>> GetNewsCategoriesAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<NewsArticle> GetNewsArticleAsync(string articleId, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<IEnumerable<NewsArticlePreview>> GetNewsArticlePreviewsAsync(string organisationCode, ABLEVersion ableVersion, string parentOrganisationCode = null, string role = null, CancellationToken cancellationToken = default);
    }
}
