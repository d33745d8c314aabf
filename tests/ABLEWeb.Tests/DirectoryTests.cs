using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages.Directories;
using ABLEWeb.Pages.Resources;
using ABLEWeb.Pages.Surveys;
using ABLEWeb.Services;
using ABLEWeb.StandIn;
using Blazored.Modal;
using Microsoft.Extensions.DependencyInjection;
using DirectoryPage = ABLEWeb.Pages.Directories.Directory;

namespace ABLEWeb.Tests;

/// <summary>
/// Directories, the guidance directory selector, resources and surveys, against the stand-in back end.
/// </summary>
public class DirectoryTests : AppTest
{
    /// <summary>
    /// The directory type is passed as a component parameter. Tests pass "safeguarding",
    /// "Safeguarding" and "Contact", so the lower-case form is also expected to load.
    /// </summary>
    private IRenderedComponent<CascadingBlazoredModal> OpenDirectory(string type) =>
        RenderPage<DirectoryPage>(x => x.Add(p => p.DirectoryType, type));

    /// <summary>
    /// Text is trimmed, so the markup's whitespace does not break the exact array comparisons.
    /// </summary>
    private static string[] Titles(IRenderedComponent<CascadingBlazoredModal> page, string selector) =>
        page.FindAll(selector).Select(x => x.TextContent.Trim()).ToArray();

    /// <summary>
    /// Takes the arguments of the most recent call with that identifier; Last throws if no such
    /// call was recorded, which fails the test.
    /// </summary>
    private object?[] LastCall(string identifier) => Browser.Calls.Last(x => x.Identifier == identifier).Args;

    [Fact]
    public async Task Able3SafeguardingDirectoryFiltersAndOpensAnItem()
    {
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var page = OpenDirectory("safeguarding");

        // WaitForAssertion is used because the cards appear only after the directory has loaded;
        // the three titles must come in this order.
        page.WaitForAssertion(() => Assert.Equal(["Chris Young", "Dana Reid", "Pastoral Office"], Titles(page, ".card.interactive h5")));
        Assert.Contains("Safeguarding Help", page.Find("h4").TextContent);
        // The card's background colour comes from the loaded directory, not from a fixed style.
        Assert.Contains("background-color: #c0392b", page.Find(".card.interactive").GetAttribute("style"));

        // Filtering by department "pastoral" narrows the three cards to one; the empty value then
        // brings all of them back.
        await page.Find("input[placeholder='Filter by department']").InputAsync(new() { Value = "pastoral" });
        Assert.Equal(["Pastoral Office"], Titles(page, ".card.interactive h5"));
        await page.Find("input").InputAsync(new() { Value = "" });

        await page.FindAll(".card.interactive").Single(x => x.TextContent.Contains("Dana Reid")).ClickAsync(new());
        var modal = page.WaitForElement("[role=dialog]");
        Assert.Contains("Designated Safeguarding Lead", modal.TextContent);
        Assert.Contains("Out of hours: 01000 000199", modal.TextContent);

        await page.FindAll(".directory-modal-contact-info").Single(x => x.TextContent.Trim() == "dsl@riverside.example").ClickAsync(new());
        // Clicking an email entry records a jsHelper.openEmailClient call whose first argument is
        // the address.
        Assert.Equal("dsl@riverside.example", LastCall("jsHelper.openEmailClient")[0]);
        await page.FindAll(".directory-modal-contact-info").Single(x => x.TextContent.Trim() == "Website").ClickAsync(new());
        Assert.EndsWith("/content/riverside-website", (string)LastCall("jsHelper.navigateToAbsoluteUrl")[0]!);
        // The second argument of navigateToAbsoluteUrl is expected to be true for the website
        // link.
        Assert.Equal(true, LastCall("jsHelper.navigateToAbsoluteUrl")[1]);
        await page.FindAll(".directory-modal-contact-info").Single(x => x.TextContent.Trim() == "Safeguarding policy").ClickAsync(new());
        Assert.EndsWith("/content/riverside-policies", (string)LastCall("jsHelper.navigateToAbsoluteUrl")[0]!);

        // The same page at another directory type loads that directory.
        page.FindComponent<DirectoryPage>().Render(x => x.Add(p => p.DirectoryType, "Contact"));
        page.WaitForAssertion(() => Assert.Contains("Contact Directory", page.Find("h4").TextContent));
        page.WaitForAssertion(() => Assert.Contains("School Office", Titles(page, ".card.interactive h5")));
    }

    [Fact]
    public async Task ARoleThatMayNotViewTheDirectorySeesAnError()
    {
        await SignInAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var roles = await Services.GetRequiredService<IAuthService>().GetClaimAsync(x => x.Organisations);
        // Parent is made current before the page renders, and this role is expected to see "An
        // error occurred." with no cards.
        await Services.GetRequiredService<IOrganisationService>().SetCurrentOrganisationAndRoleAsync(new OrganisationManagementDto(roles.Single(x => x.Role.Name == "Parent")));

        var page = OpenDirectory("Safeguarding");

        page.WaitForAssertion(() => Assert.Contains("An error occurred.", page.Markup));
        Assert.Empty(page.FindAll(".card.interactive"));
    }

    [Fact]
    public async Task Able4DirectorySelectorOffersNationalAndAuthority()
    {
        await SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var page = RenderPage<DirectorySelector>();

        page.WaitForAssertion(() => Assert.Contains("Local Authority & National Guidance", page.Find("h4").TextContent));
        // The authority offers two guidance directories, listed National first; clicking the first
        // card goes to /directories/National.
        page.WaitForAssertion(() => Assert.Equal(["National Guidance", "Authority Guidance"], Titles(page, ".item-card-title")));
        await page.FindAll(".card.flex-grow-1").First().ClickAsync(new());
        Assert.EndsWith("/directories/National", Url);
    }

    [Fact]
    public async Task DirectorySelectorGoesStraightThroughWithOneDirectory()
    {
        await SignInAsync("eli@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var page = RenderPage<DirectorySelector>();

        // Eli has a single directory, so the selector navigates to it with no click.
        page.WaitForAssertion(() => Assert.EndsWith("/directories/National", Url));
    }

    [Fact]
    public async Task ResourcesShowCardsThatNavigateOrOpenANewTab()
    {
        await SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var page = RenderPage<Resources>();

        // The index-based clicks rely on this order. Index 2, Website, opens through
        // navigateToAbsoluteUrl, while index 0 moves the app to the Contact directory.
        page.WaitForAssertion(() => Assert.Equal(["Contact Directory", "Surveys", "Website"], Titles(page, ".resource-card-title")));
        Assert.Contains("School Resources", page.Find("h4").TextContent);
        await page.FindAll(".resource-card")[2].ClickAsync(new());
        Assert.EndsWith("/content/oakwood-website", (string)LastCall("jsHelper.navigateToAbsoluteUrl")[0]!);
        await page.FindAll(".resource-card")[0].ClickAsync(new());
        Assert.EndsWith("/directories/Contact", Url);
    }

    [Fact]
    public async Task ResourcesSayWhenThereAreNone()
    {
        ApiStore api = Server.Data.Apis["ABLE3"];
        // The edit holds the store's Sync lock and happens before sign-in, so the page loads the
        // organisation without websiteUrl.
        lock (api.Sync)
        {
            api.Organisation("HILLSIDE")!.Remove("websiteUrl");
        }

        await SignInAsync("hana@hillside.example", "Hillside1", "HILLSIDE", ABLEVersion.ABLE3);
        var page = RenderPage<Resources>();

        // Once websiteUrl is gone, Hillside is expected to show the empty-state text.
        page.WaitForAssertion(() => Assert.Contains("No resources available.", page.Markup));
    }

    [Fact]
    public async Task SurveysShowTagNameDateAndLink()
    {
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var page = RenderPage<Surveys>();

        page.WaitForAssertion(() => Assert.Equal(["Pupil Voice Survey", "Online Habits Survey"], Titles(page, ".survey-title")));
        var card = page.Find(".survey-card");
        Assert.Contains("Riverside Academy", card.TextContent);
        // The first survey card is expected to show a date three days before today, in "d MMMM
        // yyyy" form.
        Assert.Contains(DateTime.Today.AddDays(-3).ToString("d MMMM yyyy"), card.TextContent);
        Assert.EndsWith("/content/survey-s3-1", card.QuerySelector("a.survey-link")!.GetAttribute("href"));
        Assert.Equal("_blank", card.QuerySelector("a.survey-link")!.GetAttribute("target"));
        // The image check expects the default survey image.
        Assert.EndsWith("/images/surveys/surveys-default.png", page.Find(".survey-image").GetAttribute("src"));
    }

    [Fact]
    public async Task SurveysWithNoneForTheRole()
    {
        await SignInAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var roles = await Services.GetRequiredService<IAuthService>().GetClaimAsync(x => x.Organisations);
        // The first organisation role in Taylor's claims is made current, and for it the page is
        // expected to list no surveys.
        await Services.GetRequiredService<IOrganisationService>().SetCurrentOrganisationAndRoleAsync(new OrganisationManagementDto(roles.First()));

        var page = RenderPage<Surveys>();

        page.WaitForAssertion(() => Assert.Contains("No Surveys available.", page.Markup));
        Assert.Empty(page.FindAll(".survey-card"));
    }
}
