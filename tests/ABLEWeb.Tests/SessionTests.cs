/*
 * Runs the session flows through real pages and services against an in-process test server. These
 * are registration with its terms dialog, password reset requests, login against a server that
 * answers with HTML error pages, logging out, the route guard and the remembered organisation.
 * Helpers pick an organisation in the typeahead, click a dialog button by its label and fill the
 * registration form. The tests then read the server's stores and the browser's session and local
 * storage to see what happened. SessionRefreshTests cuts the access-token lifetime to one second,
 * so a 1.5-second wait forces the next API call through the refresh path, once with a valid
 * refresh token and once with a rejected one.
 */
using System.Net;
using System.Text.Json;
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Pages;
using ABLEWeb.Pages.Certificates;
using ABLEWeb.Pages.Login;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using ABLEWeb.StandIn;
using Blazored.Modal;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

namespace ABLEWeb.Tests;

/// <summary>
/// The session jobs: register, request a password reset, log out, the route guard and the
/// remembered organisation, through the real pages and services against the stand-in back end.
/// </summary>
public class SessionTests : AppTest
{
    /// <summary>
    /// Typing fills the typeahead's search and a mouse-down on the first result selects it;
    /// WaitForElement covers the time the input and the results take to appear.
    /// </summary>
    private static async Task PickOrganisationAsync(IRenderedComponent<CascadingBlazoredModal> page, string text)
    {
        await page.WaitForElement(".blazored-typeahead input").InputAsync(new() { Value = text });
        await page.WaitForElement(".blazored-typeahead-results li").MouseDownAsync(new());
    }

    private static void ClickDialogButton(IRenderedComponent<CascadingBlazoredModal> page, string text)
    {
        // The click sits inside WaitForAssertion so it is retried until the dialog is rendered and
        // exactly one button has that label, since Single throws on zero or several.
        page.WaitForAssertion(() => page.FindAll("[role=dialog] button").Single(x => x.TextContent.Trim() == text).Click());
    }

    private async Task<IRenderedComponent<CascadingBlazoredModal>> SubmitRegistrationAsync(string email)
    {
        // Fills the form with matching passwords and submits it; submitting opens the terms
        // dialog, so callers go on to accept or decline.
        var page = RenderPage<Register>();
        await PickOrganisationAsync(page, "Riverside");
        page.Find("#registerUsername").Change("Robin Reader");
        page.Find("#registerEmail").Change(email);
        page.Find("#registerPassword").Change("Riverside2");
        page.Find("#confirmPassword").Change("Riverside2");
        page.Find("form").Submit();
        return page;
    }

    [Fact]
    public async Task RegistersAfterAcceptingTheTermsAndLandsOnAccount()
    {
        var page = await SubmitRegistrationAsync("robin@riverside.example");
        ClickDialogButton(page, "Accept");

        page.WaitForAssertion(() => Assert.EndsWith("/account", Url));
        // The new user now exists in the ABLE3 store, and the browser keeps the user name in
        // session storage and the picked organisation code in local storage.
        Assert.NotNull(Server.Data.Apis["ABLE3"].UserByEmail("robin@riverside.example"));
        Assert.Equal("Robin Reader", Browser.Session<string>("userName"));
        Assert.Equal("RIVERSIDE", Browser.LocalStorage["selectedDomain"]);
    }

    [Fact]
    public async Task DecliningStopsAndATakenEmailShowsTheServersMessage()
    {
        var page = await SubmitRegistrationAsync("robin@riverside.example");
        // Declining closes the dialog without registering, so the store still has no such user.
        ClickDialogButton(page, "Decline");
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("[role=dialog]")));
        Assert.Null(Server.Data.Apis["ABLE3"].UserByEmail("robin@riverside.example"));

        // This email already belongs to a user, so after accepting the terms the server's message
        // appears in a dialog, no navigation happens and no tokens are stored.
        page.Find("#registerEmail").Change("alex@riverside.example");
        page.Find("form").Submit();
        ClickDialogButton(page, "Accept");
        page.WaitForAssertion(() => Assert.Contains("An account with this email address already exists.", page.Find("[role=dialog]").TextContent));
        Assert.DoesNotContain("/account", Url);
        Assert.Null(Browser.Session<AuthTokens?>("tokens"));
    }

    [Fact]
    public async Task ResetRequestRefusesABadEmailAndConfirmsAKnownOne()
    {
        var page = RenderPage<ResetPassword>();
        await PickOrganisationAsync(page, "Riverside");
        // Submitting with no email fails the required-field check.
        await page.Find("form").SubmitAsync();
        Assert.Contains("The Email field is required.", page.Markup);
        await page.Find("#beginPasswordReset").ChangeAsync(new() { Value = "alex-at-riverside" });
        await page.Find("form").SubmitAsync();
        Assert.Contains("The Email field is not a valid e-mail address.", page.Markup);
        // Neither invalid submit reached the server, since the store holds no reset requests yet.
        Assert.Empty(Server.Data.Apis["ABLE3"].List("passwordResetRequests"));

        page.Find("#beginPasswordReset").Change("alex@riverside.example");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("An email has been sent to this address", page.Find("[role=dialog]").TextContent));
        // Single also proves exactly one request was recorded.
        Assert.Equal("alex@riverside.example", ApiStore.Str(Server.Data.Apis["ABLE3"].List("passwordResetRequests").Single(), "email"));
    }

    [Fact]
    public async Task AnErrorPageInsteadOfTheApisErrorStillFailsWithItsStatus()
    {
        // A separate web app on a free loopback port (port 0) answers every request with status
        // 500 and an HTML body instead of the API's error format.
        await using WebApplication errorPages = WebApplication.Create();
        errorPages.Urls.Add("http://127.0.0.1:0");
        errorPages.Run(http =>
        {
            http.Response.StatusCode = 500;
            return http.Response.WriteAsync("<html><body>Internal Server Error</body></html>");
        });
        await errorPages.StartAsync();
        // Points the named ABLE3 HTTP client at that app through the factory options, so the login
        // below reaches it.
        Services.Configure<HttpClientFactoryOptions>("ABLE3", x => x.HttpClientActions.Add(client => client.BaseAddress = new Uri(errorPages.Urls.Single())));

        var error = await Assert.ThrowsAsync<HttpResponseException>(() => Services.GetRequiredService<IAuthService>().LogInAsync(
            new LoginAttemptDto { Email = "alex@riverside.example", Password = "Riverside1", ParentOrganisationCode = "RIVERSIDE" }, ABLEVersion.ABLE3));

        // The status survives on the exception even though the body is HTML.
        Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
    }

    [Fact]
    public async Task LogOutClearsTheSessionAndShowsTheLoginPage()
    {
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        Services.GetRequiredService<NavigationManager>().NavigateTo("home");
        var menu = Render<NavMenu>();
        menu.WaitForAssertion(() => Assert.Contains("Latest News", menu.Markup));

        // The click is retried until the Log Out link has been rendered.
        menu.WaitForAssertion(() => menu.FindAll(".nav-link").Single(x => x.TextContent.Trim() == "Log Out").Click());

        // Logging out ends at the site root and leaves session storage empty.
        menu.WaitForAssertion(() => Assert.Equal("http://localhost/", Url));
        Assert.Empty(Browser.SessionStorage);
    }

    [Fact]
    public async Task RouteGuardSendsEachVisitorWhereTheyBelong()
    {
        // A visitor who is not signed in is sent from the dashboard to the root.
        Assert.Equal("http://localhost/", Guard<Dashboard>("home"));

        await SignInAsync("nora@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        // This signed-in user is sent from the login page to account.
        Assert.Equal("http://localhost/account", Guard<Login>(string.Empty));

        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        // A signed-in user opening the register page lands on home.
        Assert.Equal("http://localhost/home", Guard<Register>("register"));
    }

    /// <summary>Opens the page at <paramref name="from"/> through the guard; the address it ends on.</summary>
    private string Guard<TPage>(string from)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(from);
        // The address before rendering is kept, and the wait ends once the guard navigates away
        // from it; a guard that never navigates makes WaitForAssertion time out.
        string start = Url;
        // RouteData names the page type with no route values, as the router would for a plain
        // address.
        var guard = Render<RouteGuard>(p => p.Add(x => x.RouteData, new RouteData(typeof(TPage), new Dictionary<string, object?>())));
        guard.WaitForAssertion(() => Assert.NotEqual(start, Url));
        return Url;
    }

    [Fact]
    public void OrganisationPickerFiltersAndIsRememberedForTheNextVisit()
    {
        var page = RenderPage<Login>();
        page.WaitForElement(".blazored-typeahead input").Input("school");
        // "school" matches "Hillside School" too, so the filter ignores case; the two matches
        // appear in this order.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Hillside School", "Northshire Schools Trust" }, page.FindAll(".blazored-typeahead-results li").Select(x => x.TextContent)));
        // Index 1 picks the second match, whose code is written to local storage under
        // selectedDomain.
        page.FindAll(".blazored-typeahead-results li")[1].MouseDown();
        page.WaitForAssertion(() => Assert.Equal("NORTHSHIRE", Browser.LocalStorage.GetValueOrDefault("selectedDomain")));

        var nextVisit = RenderPage<Login>();
        // A fresh Login page reads that key back and shows the organisation's name as the
        // typeahead's selected value.
        nextVisit.WaitForAssertion(() => Assert.Equal("Northshire Schools Trust", nextVisit.Find(".blazored-typeahead div[tabindex]").TextContent));
    }
}

/// <summary>
/// Staying signed in: the stand-in's access tokens last a second, so the next request needs a refresh.
/// </summary>
public class SessionRefreshTests : AppTest
{
    /// <summary>
    /// Access tokens from the server last one second, so any wait longer than that expires the
    /// stored token.
    /// </summary>
    protected override int? TokenLifetimeSeconds => 1;

    [Fact]
    public async Task AnExpiredTokenIsRefreshedAndThePageLoads()
    {
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        // The tokens from sign-in are kept so the access token can be compared after the refresh.
        AuthTokens first = Browser.Session<AuthTokens>("tokens");
        // 1.5 seconds outlasts the one-second lifetime with some margin.
        await Task.Delay(1500);

        var page = RenderPage<Certificates>();

        page.WaitForAssertion(() => Assert.Contains("All Test Results", page.Markup));
        // A different access token in session storage shows that the refresh happened and was
        // stored.
        Assert.NotEqual(first.AccessToken, Browser.Session<AuthTokens>("tokens").AccessToken);
    }

    [Fact]
    public async Task AFailedRefreshEndsInTheServersError()
    {
        await SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        AuthTokens tokens = Browser.Session<AuthTokens>("tokens");
        // Replaces the stored refresh token with one the server does not know, written as
        // camelCase JSON through the web defaults.
        Browser.SessionStorage["tokens"] = JsonSerializer.Serialize(new AuthTokens(tokens.AccessToken, "unknown"), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        await Task.Delay(1500);

        // The expired access token forces a refresh, which the server refuses.
        var error = await Assert.ThrowsAsync<HttpResponseException>(() => Services.GetRequiredService<ICourseService>().GetCourseProgressAsync(ABLEVersion.ABLE4));

        // The exception's message is the server's own error text.
        Assert.Equal("Invalid refresh token.", error.Message);

        // The bell's call fails the same way: it shows no notifications and nothing goes unhandled.
        var bell = Render<BellIcon>();
        // Its refused refresh comes back well within two seconds.
        Assert.NotSame(Renderer.UnhandledException, await Task.WhenAny(Renderer.UnhandledException, Task.Delay(2000)));
        // The refused call yields no notifications, so no badge is rendered.
        Assert.Empty(bell.FindAll(".badge"));
    }
}
