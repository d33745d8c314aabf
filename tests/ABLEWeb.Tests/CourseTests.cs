using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages;
using ABLEWeb.Pages.MyCourses;
using ABLEWeb.Services;
using ABLEWeb.Shared.Components;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace ABLEWeb.Tests;

/// <summary>
/// Courses: the dashboard, carousels, course categories, my courses and studying a module, with
/// the real pages and services against the stand-in back end.
/// </summary>
public class CourseTests : AppTest
{
    /// <summary>
    /// Goes to the URL, as the router would, and renders the page there (its query parameters come
    /// from the URL).
    /// </summary>
    private IRenderedComponent<CascadingBlazoredModal> Open<TPage>(string url) where TPage : IComponent
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return RenderPage<TPage>();
    }

    private Task SignInSamAsync() => SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);

    [Fact]
    public async Task DashboardShowsCarouselRecentCoursesAndResults()
    {
        await SignInSamAsync();
        // Three newer attempts beside Sam's two (67 five days ago, 33 six days ago).
        foreach (var (score, days) in new[] { (10, 3), (20, 2), (30, 1) })
        {
            AddSamsResult("OS102", "Social Media Smarts", score, false, days);
        }
        var page = RenderPage<Dashboard>();

        page.WaitForAssertion(() => Assert.Contains("Recently Viewed Courses", page.Markup));
        Assert.Contains("Staying Safe Online", page.Find(".privevio-carousel").TextContent);
        // OS101 has one of the pupil's three pages done; WB201 tracks no progress and is left out.
        var card = Assert.Single(page.FindAll(".course-card-title"));
        Assert.Equal("Staying Safe Online", card.TextContent);
        Assert.Contains("width: 33%", page.Find(".progress-bar").GetAttribute("style"));
        // The four newest results, newest first.
        Assert.Equal(new[] { "30%", "20%", "10%", "67%" }, page.FindAll(".card-title.text-main").Select(x => x.NextElementSibling!.TextContent.Split(' ')[^1]));

        // A user without progress sees the latest courses.
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        page = RenderPage<Dashboard>();
        page.WaitForAssertion(() => Assert.Contains("Latest Courses", page.Markup));
    }

    [Fact]
    public async Task CarouselItemGoesWhereItsTypeSays()
    {
        await SignInSamAsync();
        var page = RenderPage<Dashboard>();
        // A slide with a button is followed through its button only; one without is clickable whole.
        Assert.DoesNotContain("interactive", page.WaitForElement(".privevio-carousel-window").ClassName);
        await page.Find(".privevio-carousel-button").ClickAsync(new());
        Assert.EndsWith("/courses/OS101/M1/content", Url);

        var items = new (CarouselItemMetadata Metadata, string Expected)[]
        {
            (new() { Type = CarouselItemType.CourseMenu, CourseGroup = "wellbeing" }, "/mycourses?group=wellbeing"),
            (new() { Type = CarouselItemType.QuickQuiz, CourseCode = "OS101", ModuleCode = "M1" }, "/quickquizzes/OS101/M1"),
            (new() { Type = CarouselItemType.DigitalTest, CourseCode = "OS101", ModuleCode = "M1" }, "/digitaltests/OS101/M1"),
            (new() { Type = CarouselItemType.OnlineSafetyNews }, "/onlinesafetynews"),
            (new() { Type = CarouselItemType.Story, CourseCode = "ST1" }, "/stories/ST1/chapters"),
            (new() { Type = CarouselItemType.ExternalUrl, RedirectType = CarouselItemRedirectType.NewTab, RedirectUrl = "https://example.org/" }, null!),
        };
        var carousel = Render<Carousel>(p => p
            .Add(x => x.Data, items.Select(x => new CarouselItem { BackgroundImageUrl = "", Metadata = x.Metadata }).ToList())
            .Add(x => x.ItemChangeDelay, null));

        for (int i = 0; i < items.Length; i++)
        {
            await carousel.FindAll(".k-carousel-page")[i].ClickAsync(new());
            await carousel.Find(".privevio-carousel-window").ClickAsync(new());
            if (items[i].Expected is string expected)
            {
                Assert.Contains(expected, Url);
            }
        }

        var call = Assert.Single(Browser.Calls, x => x.Identifier == "jsHelper.navigateToAbsoluteUrl");
        Assert.Equal(new object?[] { "https://example.org/", true }, call.Args);
    }

    [Fact]
    public async Task CourseCategoriesListGroupsForTheRole()
    {
        await SignInSamAsync();
        var page = Open<CourseGroupSelection>("/selectcoursegroup?action=Course");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".item-card-title").Count));
        await page.FindAll(".mb-4 > .card")[1].ClickAsync(new());
        Assert.EndsWith("/mycourses?group=wellbeing", Url);
        // A card's Explore link goes there too, and its click stops there, so the card does not
        // raise it again (bUnit drops the card's handler once the page re-renders, so it is read).
        page = Open<CourseGroupSelection>("/selectcoursegroup?action=Course");
        var explore = page.WaitForElement(".card-footer a");
        Assert.True(explore.HasAttribute("blazor:onclick:stoppropagation"));
        await explore.ClickAsync(new());
        Assert.EndsWith("/mycourses?group=online-safety", Url);

        // Only the online-safety group has quick quizzes for a pupil: straight through to it.
        Open<CourseGroupSelection>("/selectcoursegroup?action=QuickQuiz");
        page.WaitForAssertion(() => Assert.EndsWith("/quickquizzes?group=online-safety", Url));

        page = Open<CourseGroupSelection>("/selectcoursegroup?action=Bogus");
        page.WaitForAssertion(() => Assert.Contains("An error occurred.", page.Find(".validation-message").TextContent));

        // A course list the back end refuses (no organisation to list them for) shows the error too.
        Browser.SessionStorage["userDomainParentOrganisationCode"] = "null";
        page = Open<CourseGroupSelection>("/selectcoursegroup?action=Course");
        page.WaitForAssertion(() => Assert.Contains("An error occurred.", page.Find(".validation-message").TextContent));
    }

    [Fact]
    public async Task MyCoursesShowsTheGroupsCoursesWithCompletion()
    {
        await SignInSamAsync();
        var page = Open<MyCourses>("/mycourses");
        page.WaitForAssertion(() => Assert.Contains("All Courses", page.Markup));
        Assert.Contains("My Courses", page.Find("nav h4").TextContent);

        // The carousel's button changes only the group: the page shows that group.
        await page.FindAll(".privevio-carousel-button").First(x => x.TextContent.Contains("See courses")).ClickAsync(new());
        Assert.EndsWith("/mycourses?group=online-safety", Url);
        page.WaitForAssertion(() => Assert.Contains("Online Safety", page.Find("nav h4").TextContent));
        page.WaitForAssertion(() => Assert.Contains("All Courses", page.Markup));
        Assert.Contains("See courses", page.Find(".privevio-carousel").TextContent);
        Assert.Equal(new[] { "Staying Safe Online", "Staying Safe Online", "Social Media Smarts" }, page.FindAll(".course-card-title").Select(x => x.TextContent));
        Assert.All(page.FindAll(".progress-bar"), x => Assert.Contains("width: 33%", x.GetAttribute("style")));

        // A card's link opens the course, and its click stops there.
        var link = page.FindAll(".card-footer a")[0];
        Assert.True(link.HasAttribute("blazor:onclick:stoppropagation"));
        await link.ClickAsync(new());
        Assert.EndsWith("/courses/OS101/M1/content", Url);
    }

    [Fact]
    public async Task StudyingAModuleRecordsProgressAndFinishes()
    {
        await SignInSamAsync();
        var page = RenderPage<CourseContent>(p => p.Add(x => x.CourseCode, "OS101").Add(x => x.ModuleCode, "M1"));

        // The pupil's three pages; the course opens on the last page done.
        page.WaitForAssertion(() => Assert.Equal("Introduction", page.Find("h4.m-4").TextContent));
        Assert.Equal(new[] { "Introduction", "Passwords", "Sharing Safely" }, page.FindAll(".course-label").Select(x => x.TextContent));
        await page.Find("#next").ClickAsync(new());
        Assert.Equal("Passwords", page.Find("h4.m-4").TextContent);
        Assert.True(page.Find("#next").HasAttribute("disabled"));
        Assert.Contains("to view the next page", page.Find("#markAsDone-tooltip").GetAttribute("title"));
        page.WaitForAssertion(() => Assert.Contains(Browser.Calls, x => x.Identifier == "jsHelper.replaceIFrameContent" && x.Args[1]!.ToString()!.EndsWith("/content/os101-passwords")));

        await page.Find(".mark-as-done-btn").ClickAsync(new());
        page.WaitForAssertion(() => Assert.False(page.Find("#next").HasAttribute("disabled")));

        // Leaving and coming back: the stored progress opens on the page done.
        page = RenderPage<CourseContent>(p => p.Add(x => x.CourseCode, "OS101").Add(x => x.ModuleCode, "M1"));
        page.WaitForAssertion(() => Assert.Equal("Passwords", page.Find("h4.m-4").TextContent));
        Assert.Equal("Done", page.Find(".course-page-btns.btn-main[disabled]:not(#prev)").TextContent);
        await page.Find("#next").ClickAsync(new());
        Assert.Contains("to finish the course", page.Find("#markAsDone-tooltip").GetAttribute("title"));
        await page.Find(".mark-as-done-btn").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Finish", page.Find("#next:not([disabled])").TextContent));

        page.Find("#next").Click(); // the click waits on the modal it opens
        var dialog = page.WaitForElement("[role=dialog]");
        Assert.Contains("Congratulations!", dialog.TextContent);
        Assert.Equal(new[] { "Take a Quick Quiz", "Take a Digital Test" }, dialog.QuerySelectorAll("#multi-button-modal-buttons button").Select(x => x.TextContent));
        await page.Find("#multi-button-modal-buttons button").ClickAsync(new());
        page.WaitForAssertion(() => Assert.EndsWith("/quickquizzes/OS101/M1", Url));
    }

    [Fact]
    public async Task CourseContentRules()
    {
        // A course of another organisation is refused.
        await SignInAsync("hana@hillside.example", "Hillside1", "HILLSIDE", ABLEVersion.ABLE3);
        var page = RenderPage<CourseContent>(p => p.Add(x => x.CourseCode, "R-SAFE1").Add(x => x.ModuleCode, "M1"));
        page.WaitForAssertion(() => Assert.Contains("An error occurred.", page.Find(".validation-message").TextContent));

        // A teacher sees the teacher's pages and, at the end, the teacher's quiz but not the pupils' test.
        await SignInAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var organisations = Services.GetRequiredService<IOrganisationService>();
        var teacher = (await Services.GetRequiredService<IAuthService>().GetClaimAsync(x => x.Organisations)).First(x => x.Role.Name == "Teacher");
        await organisations.SetCurrentOrganisationAndRoleAsync(new OrganisationManagementDto(teacher));
        page = RenderPage<CourseContent>(p => p.Add(x => x.CourseCode, "R-SAFE1").Add(x => x.ModuleCode, "M1"));
        page.WaitForAssertion(() => Assert.Equal(new[] { "Welcome", "Asking for Help" }, page.FindAll(".course-label").Select(x => x.TextContent)));
        await page.Find(".mark-as-done-btn").ClickAsync(new());
        await page.WaitForElement("#next:not([disabled])").ClickAsync(new());
        await page.Find(".mark-as-done-btn").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Finish", page.Find("#next:not([disabled])").TextContent));
        page.Find("#next").Click();
        Assert.Equal(new[] { "Take a Quick Quiz" }, page.WaitForElement("[role=dialog]").QuerySelectorAll("#multi-button-modal-buttons button").Select(x => x.TextContent));

        // A free course has no Mark as Done and no lock.
        await SignInSamAsync();
        page = RenderPage<CourseContent>(p => p.Add(x => x.CourseCode, "OS102").Add(x => x.ModuleCode, "M1"));
        page.WaitForAssertion(() => Assert.False(page.Find("#next").HasAttribute("disabled")));
        Assert.Empty(page.FindAll(".mark-as-done-btn"));
    }
}
