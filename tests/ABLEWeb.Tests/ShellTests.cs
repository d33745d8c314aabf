/*
 * Checks the signed-in shell for ABLE3 and ABLE4 organisations: the menu items each organisation
 * and role get, the menu reloading when the role changes and collapsing on course content, and the
 * organisation's stylesheet and font being injected through JS modules and removed on dispose. It
 * also covers feature gating in PageTemplate, the notification bell and the 404 page.
 * SignInAsRoleAsync signs in and, when a role is named, makes the organisation entry holding that
 * role current through the organisation service. Expected menus are written as labels joined by
 * '|'.
 */
using System.Text.Json.Nodes;
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages.NewsBuilder;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace ABLEWeb.Tests;

/// <summary>
/// The signed-in shell: the branded layout, the side menu, feature gating and the bell; and the 404 page.
/// </summary>
public class ShellTests : AppTest
{
    /// <summary>
    /// With a null role, the user keeps whatever role sign-in selected.
    /// </summary>
    private async Task SignInAsRoleAsync(string email, string password, string parentCode, ABLEVersion version, string? role = null)
    {
        await SignInAsync(email, password, parentCode, version);
        if (role is not null)
        {
            await SwitchRoleAsync(role);
        }
    }

    private async Task SwitchRoleAsync(string role)
    {
        // Reads the organisations claim of the current session; Single fails the test unless
        // exactly one entry has a role of that name.
        var roles = await Services.GetRequiredService<IAuthService>().GetClaimAsync(x => x.Organisations);
        await Services.GetRequiredService<IOrganisationService>().SetCurrentOrganisationAndRoleAsync(new OrganisationManagementDto(roles.Single(x => x.Role.Name == role)));
    }

    private static string[] MenuItems(IRenderedComponent<NavMenu> menu) => menu.FindAll(".nav-item-text").Select(x => x.TextContent.Trim()).ToArray();

    /// <summary>
    /// Every template gets the same heading and a child paragraph with id content, so a test can
    /// tell whether the body was shown or replaced by the unavailable message.
    /// </summary>
    private IRenderedComponent<PageTemplate> RenderTemplate(Action<ComponentParameterCollectionBuilder<PageTemplate>> parameters) =>
        Render<PageTemplate>(x => parameters(x.Add(p => p.Heading, "Page").AddChildContent("<p id=content>Shown</p>")));

    /// <summary>
    /// Each case gives an email, password, parent code, version, optional role and the expected
    /// menu labels. The last case is the user from the case before with no role picked, who sees
    /// only Account and Log Out.
    /// </summary>
    [Theory]
    [InlineData("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3, null,
        "Home|My Courses|Quick Quizzes|Digital Tests|Test Results|Online Safety News|Resources|Latest News|Safeguarding Help|Account|Log Out")]
    [InlineData("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3, "Parent", "Home|My Courses|Resources|Latest News|Account|Log Out")]
    [InlineData("hana@hillside.example", "Hillside1", "HILLSIDE", ABLEVersion.ABLE3, null, "Home|Resources|Account|Log Out")]
    [InlineData("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4, null,
        "Home|My Courses|Quick Quizzes|Digital Tests|Test Results|Online Safety News|School Resources|Latest News|Safeguarding Help|Stories|Local Authority & National Guidance|Account|Log Out")]
    [InlineData("eli@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4, null, "Home|My Courses|Quick Quizzes|School Resources|Latest News|Local Authority & National Guidance|Account|Log Out")]
    [InlineData("tessa@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4, "Teacher",
        "Home|My Courses|Quick Quizzes|Digital Tests|Test Results|School Resources|Latest News|Safeguarding Help|Stories|Local Authority & National Guidance|Teach Hub|Account|Log Out")]
    [InlineData("tessa@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4, null, "Account|Log Out")]
    public async Task MenuFollowsOrganisationAndRole(string email, string password, string parentCode, ABLEVersion version, string? role, string items)
    {
        await SignInAsRoleAsync(email, password, parentCode, version, role);
        var menu = Render<NavMenu>();

        menu.WaitForAssertion(() => Assert.Equal(items.Split('|'), MenuItems(menu)));
        // The greeting starts with the part of the email before '@', compared ignoring case
        // because the shown name may be capitalised.
        menu.WaitForAssertion(() => Assert.StartsWith("Hi, " + email.Split('@')[0], menu.Find(".sidebarUserText span").TextContent, StringComparison.OrdinalIgnoreCase));
        // Where Teach Hub is listed, its link opens in a new tab and points at the server's
        // teach-hub content.
        if (items.Contains("Teach Hub"))
        {
            var teachHub = menu.FindAll("a").Single(x => x.TextContent.Contains("Teach Hub"));
            Assert.Equal("_blank", teachHub.GetAttribute("target"));
            Assert.EndsWith("/content/teach-hub", teachHub.GetAttribute("href"));
        }
    }

    [Fact]
    public async Task MenuReloadsOnProfileChangeAndCollapsesInContent()
    {
        // After each switch the menu is the one a fresh sign-in with that role shows.
        await SignInAsRoleAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3, "Teacher");
        var menu = Render<NavMenu>();
        menu.WaitForAssertion(() => Assert.Contains("Safeguarding Help", MenuItems(menu)));
        // The switch runs on the renderer's dispatcher, and the menu reloads in response to the
        // profile change.
        await menu.InvokeAsync(() => SwitchRoleAsync("Parent"));
        menu.WaitForAssertion(() => Assert.Equal("Home|My Courses|Resources|Latest News|Account|Log Out".Split('|'), MenuItems(menu)));

        // Tessa also holds Elmfield's Student role here.
        await DisposeComponentsAsync();
        // A second organisation entry with its pin code is added straight to the ABLE4 store
        // before signing in again, so the new session's claim includes it.
        Server.Data.Apis["ABLE4"].UserByEmail("tessa@northshire.example")!["organisations"]!.AsArray().Add(new JsonObject { ["organisationCode"] = "NS-ELMFIELD", ["pinCode"] = "4321" });
        await SignInAsRoleAsync("tessa@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4, "Teacher");
        menu = Render<NavMenu>();
        // The sidebar caption reads the current role, then a comma, then the organisation's name.
        menu.WaitForAssertion(() => Assert.Equal("Teacher, Oakwood High School", menu.Find(".sidebarUserText p").TextContent));
        menu.WaitForAssertion(() => Assert.Contains("Stories", MenuItems(menu)));

        await menu.InvokeAsync(() => SwitchRoleAsync("Staff"));
        menu.WaitForAssertion(() => Assert.Equal("Staff, Northshire Schools Trust", menu.Find(".sidebarUserText p").TextContent));
        // Staff at the trust level get no courses, quizzes, tests or stories.
        menu.WaitForAssertion(() => Assert.Equal("Home|School Resources|Latest News|Safeguarding Help|Local Authority & National Guidance|Teach Hub|Account|Log Out".Split('|'), MenuItems(menu)));
        await menu.InvokeAsync(() => SwitchRoleAsync("Student"));
        menu.WaitForAssertion(() => Assert.Equal("Home|My Courses|Quick Quizzes|School Resources|Latest News|Local Authority & National Guidance|Account|Log Out".Split('|'), MenuItems(menu)));

        var navigation = Services.GetRequiredService<NavigationManager>();
        // A course content address collapses the sidebar; going home expands it again, and the top
        // toggle collapses it by hand.
        await menu.InvokeAsync(() => navigation.NavigateTo("courses/OS101/M1/content"));
        menu.WaitForAssertion(() => Assert.Contains("sidebar-collapsed", menu.Find("#accordionSidebar").ClassName));
        await menu.InvokeAsync(() => navigation.NavigateTo("home"));
        menu.WaitForAssertion(() => Assert.DoesNotContain("sidebar-collapsed", menu.Find("#accordionSidebar").ClassName));
        await menu.Find("#sidebarToggleTop a").ClickAsync(new());
        Assert.Contains("sidebar-collapsed", menu.Find("#accordionSidebar").ClassName);
    }

    [Fact]
    public async Task LayoutAppliesTheOrganisationsStylesheetAndFont()
    {
        // The organisation record is shared with the running server, so its font is changed under
        // the store's Sync lock before sign-in loads it.
        lock (Server.Data.Apis["ABLE3"].Sync)
        {
            // fileUrl starts with "~/", which ends up resolved against the ABLE3 server's base, as
            // the downloadFont expectation shows.
            Server.Data.Apis["ABLE3"].Organisation("RIVERSIDE")!["font"] = JsonNode.Parse("""{"faces": [{"familyName": "Quillbrook", "fileUrl": "~/fonts/quillbrook.woff2", "style": "Italic", "weight": 700}]}""");
        }

        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var layout = Render<MainLayout>(x => x.Add(p => p.Body, "<h1>Body</h1>"));

        string stylesheet = new Uri(Server.ABLE3, "organisations/RIVERSIDE/stylesheet").ToString();
        layout.WaitForAssertion(() => Assert.True(Browser.Called("applyFontFamily")));
        // Each call is flattened to an identifier(args) string, and storage calls are dropped
        // because their number and timing can vary.
        string[] calls = Browser.Calls.Select(x => x.Identifier + "(" + string.Join(",", x.Args) + ")").Where(x => !x.Contains("Storage")).ToArray();
        // The order is fixed: both modules are imported, the organisation stylesheet is injected
        // before the theme overrides, and then the font is downloaded and applied to the layout
        // container.
        Assert.Equal([
            "import(./js/modules/stylesheet-injection.js)", "import(./js/modules/font-injection.js)",
            $"injectStylesheetIntoHead({stylesheet})", "injectStylesheetIntoHead(css/webthemeoverrides.css)",
            $"downloadFont(Quillbrook,{new Uri(Server.ABLE3, "fonts/quillbrook.woff2")},Italic,700)", "applyFontFamily(Quillbrook,main-layout-container)"], calls);
        Assert.Equal("Body", layout.Find("#content h1").TextContent);

        // The menu's storage reads may still finish after the layout is gone.
        await DisposeComponentsAsync();
        // After dispose, the last non-storage call removes the organisation stylesheet and takes
        // its URL as the argument.
        var last = Browser.Calls.Last(x => !x.Identifier.Contains("Storage"));
        Assert.Equal(stylesheet, last.Args[0]);
        Assert.Equal("removeStylesheetFromHead", last.Identifier);
    }

    [Fact]
    public async Task PagesShowFeatureUnavailableWhenTheOrganisationLacksTheFeatureOrVersion()
    {
        await SignInAsync("hana@hillside.example", "Hillside1", "HILLSIDE", ABLEVersion.ABLE3);

        // This organisation lacks the News feature, so the page shows the message and none of its
        // filters.
        var news = RenderPage<NewsBuilder>();
        news.WaitForAssertion(() => Assert.Contains("Feature unavailable.", news.Markup));
        Assert.Empty(news.FindAll(".filter-team-dropdown"));

        ABLE3Feature[] newsOrContacts = [ABLE3Feature.News, ABLE3Feature.ContactDirectory];
        // Without a pattern the template needs every listed feature, while Any needs one. Only
        // "any" shows its content, so the organisation has ContactDirectory but not News.
        var all = RenderTemplate(x => x.Add(p => p.RequiredABLE3Features, newsOrContacts));
        var any = RenderTemplate(x => x.Add(p => p.RequiredABLE3Features, newsOrContacts).Add(p => p.RequiredABLE3FeaturesMatchPattern, PageTemplateFeatureMatchPattern.Any));
        // Limiting the template to ABLE4 hides the content from this ABLE3 sign-in.
        var able4Only = RenderTemplate(x => x.Add(p => p.SupportedABLEVersions, [ABLEVersion.ABLE4]));
        any.WaitForAssertion(() => Assert.Equal("Shown", any.Find("#content").TextContent));
        all.WaitForAssertion(() => Assert.Contains("Feature unavailable.", all.Markup));
        able4Only.WaitForAssertion(() => Assert.Contains("Feature unavailable.", able4Only.Markup));
        Assert.Empty(any.FindAll(".bell-icon"));
    }

    [Fact]
    public async Task BellCountsUnreadNotificationsAndOpeningOneGoesToItsPage()
    {
        await SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var page = RenderTemplate(_ => { });

        // This user starts with two unread notifications.
        page.WaitForAssertion(() => Assert.Equal("2", page.Find(".bell-icon .badge").TextContent));
        await page.Find(".bell-icon button").ClickAsync(new());
        // Opening one navigates to its article and marks it read, so the count drops to 1.
        await page.FindAll(".dropdown-item").Single(x => x.TextContent.Contains("Science Museum Trip")).ClickAsync(new());

        page.WaitForAssertion(() => Assert.EndsWith("/latestnews/n4-1", Url));
        page.WaitForAssertion(() => Assert.Equal("1", page.Find(".bell-icon .badge").TextContent));
        // A fresh template loads the count again and still shows 1, so the read state is kept
        // beyond the first component.
        var again = RenderTemplate(_ => { });
        again.WaitForAssertion(() => Assert.Equal("1", again.Find(".bell-icon .badge").TextContent));
    }

    [Fact]
    public void AnUnknownAddressShowsThe404PageInTheErrorLayout()
    {
        // No route matches this address, so App renders its not-found content inside the error
        // layout.
        Services.GetRequiredService<NavigationManager>().NavigateTo("no-such-page");
        var app = Render<App>();

        app.WaitForAssertion(() => Assert.Equal("404", app.Find(".container.text-center > h1").TextContent));
        Assert.Contains("Page does not exist", app.Find(".container.text-center").TextContent);
    }
}
