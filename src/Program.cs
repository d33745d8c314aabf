using ABLEWeb.Helpers;
using ABLEWeb.Services;
using ABLEWeb.Services.Feeds;
using IneqeComponentLibrary.Loader;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace ABLEWeb;

public partial class Program
{
    /// <summary>
    /// Registers everything the app injects. Services are scoped, which in the browser gives one
    /// shared instance for the whole app.
    /// </summary>
    private static void ConfigureServices(WebAssemblyHostBuilder builder)
    {
        ConfigureBrowserStorage(builder);
        ConfigureModals(builder);
        ConfigureHttpClients(builder);
        RegisterServices(builder.Services);
    }

    /// <summary>
    /// The app's own services; public so the tests register the same ones.
    /// </summary>
    public static void RegisterServices(IServiceCollection services)
    {
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IAzureFunctionsService, AzureFunctionsService>();
        services.AddScoped<ICourseService, CourseService>();
        services.AddScoped<IDirectoryService, DirectoryService>();
        services.AddScoped<IFeatureService, FeatureService>();
        services.AddScoped<IFeedsService, FeedsService>();
        services.AddScoped<IOrganisationService, OrganisationService>();
        services.AddScoped<IPresetService, PresetService>();
        services.AddScoped<IPushNotificationService, PushNotificationService>();
        services.AddScoped<IStoryService, StoryService>();
        services.AddScoped<ISurveyService, SurveyService>();
        services.AddScoped<ILayoutService, LayoutService>();
        services.AddScoped<IJSHelperService, JSHelperService>();
        services.AddScoped<INewsArticleService, NewsArticleService>();
        // The loader component and the pages must share one instance to show and hide the same
        // loader.
        services.AddScoped<IneqeLoaderService>();
        services.AddAutoMapper(cfg => cfg.AddProfile<MappingProfile>());
    }
}
