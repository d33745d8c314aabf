using System.Text.Json.Nodes;
using ABLEWeb.Common.Enums;
using ABLEWeb.Helpers;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.StandIn;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

// UserEvent is static: a sign-in in one test would reach another test's menu on its renderer.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ABLEWeb.Tests;

/// <summary>
/// One test's world: the stand-in server on loopback ports and a bUnit context holding the app's
/// own services and named clients, pointed at that server.
/// </summary>
public abstract class AppTest : BunitContext, IAsyncLifetime
{
    static AppTest()
    {
        // The first request of a run starts both servers cold; the default second is too short.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    protected StandInServer Server { get; private set; } = null!;
    protected FakeBrowser Browser { get; } = new();

    /// <summary>The stand-in's access-token lifetime, in seconds.</summary>
    protected virtual int? TokenLifetimeSeconds => null;

    public async Task InitializeAsync()
    {
        Server = await StandInServer.StartAsync(accessTokenLifetimeSeconds: TokenLifetimeSeconds);
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["HttpClients:AzureFunctions"] = Server.AzureFunctions.ToString(),
            ["HttpClients:ABLE3"] = Server.ABLE3.ToString(),
            ["HttpClients:ABLE4"] = Server.ABLE4.ToString(),
        }).Build();

        Services.AddSingleton<IJSRuntime>(Browser);
        Services.AddBlazoredSessionStorage();
        Services.AddBlazoredLocalStorage();
        Services.AddBlazoredModal();
        Services.AddTransient<IModalHelperService, ModalHelperService>();
        new HttpClientConfigurer().Configure(Services, configuration);
        Program.RegisterServices(Services);
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        await Server.DisposeAsync();
    }

    /// <summary>
    /// Renders the page inside the modal host, as App.razor does, so the modals it shows are in
    /// the markup.
    /// </summary>
    protected IRenderedComponent<CascadingBlazoredModal> RenderPage<TPage>(Action<ComponentParameterCollectionBuilder<TPage>>? parameters = null)
        where TPage : IComponent
    {
        return Render<CascadingBlazoredModal>(host => host.AddChildContent<TPage>(parameters ?? (_ => { })));
    }

    /// <summary>
    /// Signs in as the Login page does: the tokens and claims go to session storage and, when the
    /// user has one role, it becomes the current one.
    /// </summary>
    protected async Task SignInAsync(string email, string password, string parentOrganisationCode, ABLEVersion version)
    {
        var authService = Services.GetRequiredService<IAuthService>();
        await authService.LogInAsync(new LoginAttemptDto { Email = email, Password = password, ParentOrganisationCode = parentOrganisationCode }, version);
        var roles = await authService.GetClaimAsync(x => x.Organisations);
        if (roles is not null && roles.Count() == 1)
        {
            await Services.GetRequiredService<IOrganisationService>().SetCurrentOrganisationAndRoleAsync(new OrganisationManagementDto(roles.First()));
        }
    }

    protected string Url => Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>Stores a digital test result of Sam's (Oakwood Pupil) for module M1, submitted that many days ago.</summary>
    protected void AddSamsResult(string course, string courseName, int score, bool isCpd, int daysAgo) =>
        Server.Data.Apis["ABLE4"].Array("results").Add(new JsonObject
        {
            ["userId"] = "u4-sam", ["role"] = "Pupil", ["course"] = course, ["module"] = "M1", ["courseName"] = courseName,
            ["score"] = score, ["isCpd"] = isCpd, ["submitTime"] = DateTime.UtcNow.AddDays(-daysAgo).ToString("O"),
        });
}
