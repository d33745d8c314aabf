/*
 * Starts the WebAssembly client. Main creates the host builder, attaches App to the "#app" element
 * and HeadOutlet after the head element, and registers services through ConfigureServices. Only
 * then does it build and run the host, since the service container is fixed at Build. The private
 * helpers each add one group of services to the builder's collection: session and local browser
 * storage, modal support with a transient modal helper, and HTTP clients set up by
 * HttpClientConfigurer.
 */
using System.Threading.Tasks;
using ABLEWeb;
using ABLEWeb.Helpers;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.SessionStorage;
using IneqeComponentLibrary.Loader;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace ABLEWeb;


public partial class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        ConfigureServices(builder);

        await builder.Build().RunAsync();
    }

    private static void ConfigureBrowserStorage(WebAssemblyHostBuilder wasmHostBuilder)
    {
        var services = wasmHostBuilder.Services;
        services.AddBlazoredSessionStorage();
        services.AddBlazoredLocalStorage();
    }

    private static void ConfigureModals(WebAssemblyHostBuilder wasmHostBuilder)
    {
        var services = wasmHostBuilder.Services;
        services.AddBlazoredModal();
        // Transient, so each injection point receives a new helper instance.
        services.AddTransient<IModalHelperService, ModalHelperService>();
    }

    private static void ConfigureHttpClients(WebAssemblyHostBuilder wasmHostBuilder)
    {
        var httpClientConfigurer = new HttpClientConfigurer();

        httpClientConfigurer.Configure(wasmHostBuilder);
    }
}
