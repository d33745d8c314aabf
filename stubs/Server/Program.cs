// Stand-in for the ABLE back end: the host, its three ports (AzureFunctions, ABLE3 and ABLE4 web APIs) and the AzureFunctions endpoints.
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Connections.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace ABLEWeb.StandIn;

/// <summary>
/// Starts the stand-in back end. Each service answers at the root of its own port; the settings
/// (StandIn:Ports:*, StandIn:DataFile, StandIn:AccessTokenLifetimeSeconds) pick the ports, the data file
/// and how long an access token lasts. A port of 0 takes a free loopback port.
/// </summary>
public static class Program
{
    /// <summary>The service names, which are also the ports' setting keys.</summary>
    public const string AzureFunctions = "AzureFunctions";
    private const string ServiceItemKey = "stand-in-service";

    public static async Task Main(string[] args)
    {
        await using WebApplication app = Build(args);
        await app.RunAsync();
    }

    /// <summary>Builds (but does not start) the stand-in from the settings and the command-line arguments.</summary>
    public static WebApplication Build(params string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        IConfigurationSection settings = builder.Configuration.GetSection("StandIn");

        string dataFile = Path.Combine(builder.Environment.ContentRootPath, settings["DataFile"] ?? "sample-data.json");
        TimeSpan tokenLifetime = TimeSpan.FromSeconds(settings.GetValue("AccessTokenLifetimeSeconds", 3600));
        DataStore data = DataStore.Load(dataFile, tokenLifetime);

        // Every listener tags its connections with the service it is for, so the endpoints know which
        // service was called whatever the port numbers are.
        var listeners = new Dictionary<string, ListenOptions>();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (string service in data.Apis.Keys.Prepend(AzureFunctions))
            {
                int port = settings.GetValue($"Ports:{service}", 0);
                void Tag(ListenOptions listen)
                {
                    listen.Use(next => connection =>
                    {
                        connection.Items[ServiceItemKey] = service;
                        return next(connection);
                    });
                    listeners[service] = listen;
                }

                if (port == 0)
                {
                    kestrel.Listen(IPAddress.Loopback, 0, Tag);
                }
                else
                {
                    kestrel.ListenLocalhost(port, Tag);
                }
            }
        });

        builder.Services.AddSingleton(data);
        builder.Services.AddSingleton(new StandInListeners(listeners));
        builder.Services.AddCors(cors => cors.AddDefaultPolicy(policy => policy
            .AllowAnyOrigin()
            .AllowAnyMethod()
            .WithHeaders("Authorization", "X-Refresh-Token", "Content-Type")
            .WithExposedHeaders("X-Refresh-Token", "Authorization")));

        WebApplication app = builder.Build();
        app.UseExceptionHandler(handler => handler.Run(http => http.Response.WriteAsJsonAsync(new { error = "The stand-in server failed to answer." })));
        app.UseCors();
        MapAzureFunctions(app.MapGroup("").AddEndpointFilter((context, next) =>
            ServiceOf(context.HttpContext) == AzureFunctions ? next(context) : ValueTask.FromResult<object?>(Error(404, "Not found."))));
        app.MapGroup("").AddEndpointFilter((context, next) =>
            data.Apis.ContainsKey(ServiceOf(context.HttpContext) ?? string.Empty) ? next(context) : ValueTask.FromResult<object?>(Error(404, "Not found."))).MapWebApi();
        app.MapFallback(() => Error(404, "Not found."));

        return app;
    }

    /// <summary>The service (AzureFunctions, ABLE3, ABLE4) whose port the request came in on.</summary>
    public static string? ServiceOf(HttpContext http) =>
        http.Features.Get<IConnectionItemsFeature>()?.Items.TryGetValue(ServiceItemKey, out object? service) == true ? service as string : null;

    public static IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);

    private static void MapAzureFunctions(RouteGroupBuilder functions)
    {
        functions.MapGet("configuration/domains", (DataStore data, string? domain) =>
            data.Domains[domain ?? string.Empty] is JsonNode profile
                ? Results.Text(profile.ToJsonString(), "application/json")
                : Error(404, $"No configuration for the domain \"{domain}\"."));

        functions.MapGet("{version}/keys/{keyName}", (DataStore data, string version, string keyName) =>
            !data.Apis.TryGetValue(version, out ApiStore? api) ? Error(404, $"Unknown ABLE version \"{version}\".")
            : keyName != "AppUsers" ? Error(404, $"Unknown key \"{keyName}\".")
            : Results.Text(api.ApiKey, "text/plain"));
    }
}

/// <summary>The listeners of a built stand-in by service name; after start they hold the bound ports.</summary>
public sealed record StandInListeners(IReadOnlyDictionary<string, ListenOptions> ByService);

/// <summary>
/// The stand-in started inside another process (tests): <c>await using var server = await StandInServer.StartAsync(...)</c>,
/// then point the app's clients at <see cref="AzureFunctions"/>, <see cref="ABLE3"/> and <see cref="ABLE4"/>.
/// </summary>
public sealed class StandInServer : IAsyncDisposable
{
    private StandInServer(WebApplication app)
    {
        App = app;
        Data = app.Services.GetRequiredService<DataStore>();
        Addresses = app.Services.GetRequiredService<StandInListeners>().ByService
            .ToDictionary(x => x.Key, x => new Uri($"http://127.0.0.1:{x.Value.IPEndPoint!.Port}/"), StringComparer.OrdinalIgnoreCase);
    }

    #region Properties

    public WebApplication App { get; }

    /// <summary>The live data, e.g. to look at what the app changed.</summary>
    public DataStore Data { get; }

    /// <summary>The root address of each service by name (AzureFunctions, ABLE3, ABLE4).</summary>
    public IReadOnlyDictionary<string, Uri> Addresses { get; }

    public Uri AzureFunctions => Addresses[Program.AzureFunctions];
    public Uri ABLE3 => Addresses["ABLE3"];
    public Uri ABLE4 => Addresses["ABLE4"];

    #endregion

    /// <summary>Starts the stand-in on free loopback ports; the access-token lifetime is the settings' one when none is given.</summary>
    public static async Task<StandInServer> StartAsync(int? accessTokenLifetimeSeconds)
    {
        string[] ports = [$"--StandIn:Ports:{Program.AzureFunctions}=0", "--StandIn:Ports:ABLE3=0", "--StandIn:Ports:ABLE4=0"];
        WebApplication app = Program.Build(accessTokenLifetimeSeconds is null ? ports : [.. ports, $"--StandIn:AccessTokenLifetimeSeconds={accessTokenLifetimeSeconds}"]);
        await app.StartAsync();

        return new StandInServer(app);
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
