// Stand-in for Blazored.Modal's service registration.
using Blazored.Modal.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.Modal;

public static class ModalServiceCollectionExtension
{
    /// <summary>
    /// Registers IModalService; one instance serves the app and its CascadingBlazoredModal.
    /// </summary>
    public static IServiceCollection AddBlazoredModal(this IServiceCollection services)
    {
        return services.AddScoped<IModalService, ModalService>();
    }
}
