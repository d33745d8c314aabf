/*
 * Reads an organisation's layout resources for an ABLEVersion: its font theme, image URLs by id,
 * and carousels, each delivered as CarouselData with its items.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services
{
    public interface ILayoutService
    {
        Task<FontTheme> GetFontAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<string> GetImageUrlAsync(string organisationCode, string imageId, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        /// <summary>
        /// This method and GetCarouselAsync take a role id, while GetAllCarouselsAsync takes none.
        /// </summary>
        Task<IEnumerable<CarouselData>> GetCarouselGroupAsync(string organisationCode, string groupId, string roleId, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<IEnumerable<CarouselData>> GetAllCarouselsAsync(string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<CarouselData> GetCarouselAsync(string organisationCode, string carouselId, string roleId, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    }
}
