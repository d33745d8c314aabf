using ABLEWeb.Models;
using AutoMapper;

namespace ABLEWeb.Helpers
{
    /// <summary>
    /// The object maps the pages use: registration form to request body, and news preview to grid
    /// row.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // ConfirmPassword exists only on the view model, so it is left behind.
            CreateMap<RegistrationViewModel, RegistrationDto>();
            CreateMap<NewsArticlePreview, NewsArticlePreviewViewModel>();
        }
    }
}
