using ABLEWeb.Common.Enums;
using ABLEWeb.HttpMessageHandlers;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace ABLEWeb.Helpers
{
    /// <summary>
    /// Registers the named HTTP clients: one web API client per ABLE version and the Azure
    /// Functions client. Base addresses come from the "HttpClients" section of appsettings.json,
    /// keyed by client name.
    /// </summary>
    public class HttpClientConfigurer
    {
        private const string BaseAddressesSection = "HttpClients";

        public void Configure(WebAssemblyHostBuilder builder)
        {
            Configure(builder.Services, builder.Configuration);
        }

        public void Configure(IServiceCollection services, IConfiguration configuration)
        {
            IConfigurationSection baseAddresses = configuration.GetSection(BaseAddressesSection);

            services.AddTransient<ApiErrorResponseHttpMessageHandler>();

            // Web API failures become HttpResponseExceptions, and a 401 refreshes the session once.
            foreach (ABLEVersion ableVersion in Enum.GetValues<ABLEVersion>())
            {
                string name = HttpClientMetadata.WebApi.GetName(ableVersion);
                services.AddHttpClient(name, x => x.BaseAddress = new Uri(baseAddresses[name]!))
                    .AddHttpMessageHandler<ApiErrorResponseHttpMessageHandler>();
            }

            string azureFunctionsName = HttpClientMetadata.AzureFunctions.Name;
            services.AddHttpClient(azureFunctionsName, x => x.BaseAddress = new Uri(baseAddresses[azureFunctionsName]!));
        }
    }
}
