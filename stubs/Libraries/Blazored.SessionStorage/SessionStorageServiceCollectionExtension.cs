// Stand-in for Blazored.SessionStorage's service registration.
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.SessionStorage;

public static class SessionStorageServiceCollectionExtension
{
    /// <summary>
    /// Registers ISessionStorageService.
    /// </summary>
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services)
    {
        return services.AddScoped<ISessionStorageService, SessionStorageService>();
    }
}
