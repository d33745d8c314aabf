/*
 * Exercises the story pages after signing in. The Stories list leads to a story's chapter cards.
 * StoryContent shows one chapter chosen by the c query parameter, steps through chapters with its
 * previous and next buttons, and loads content through JS interop calls that Browser records. Read
 * sets the address before rendering, because the page takes its chapter from the current URL.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Pages.Stories;
using ABLEWeb.Shared;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace ABLEWeb.Tests;

/// <summary>
/// Stories: the list, a story's chapters and reading chapter by chapter, against the stand-in.
/// </summary>
public class StoryTests : AppTest
{
    /// <summary>Goes to the address as the router would and renders the story page there.</summary>
    private IRenderedComponent<CascadingBlazoredModal> Read(string url, string storyCode)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return RenderPage<StoryContent>(p => p.Add(x => x.StoryCode, storyCode));
    }

    /// <summary>The arguments of the last call to the JS function.</summary>
    private object?[] LastCall(string identifier) => Browser.Calls.Last(x => x.Identifier == identifier).Args;

    /// <summary>
    /// Sam's account can read stories; the last test uses eli's account, whose role cannot.
    /// </summary>
    private Task SignInAsSamAsync() => SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);

    [Fact]
    public async Task ListsStoriesAndAStoryItsChapters()
    {
        await SignInAsSamAsync();
        var stories = RenderPage<Stories>();
        // Jo's Story comes first, so the first card clicked below leads to ST1.
        stories.WaitForAssertion(() => Assert.Equal(["Jo's Story", "The Group Chat"], stories.FindAll(".item-card-title").Select(x => x.TextContent)));
        stories.FindAll(".card.flex-grow-1")[0].Click();
        stories.WaitForAssertion(() => Assert.EndsWith("/stories/ST1/chapters", Url));

        var chapters = RenderPage<StoryChapters>(p => p.Add(x => x.StoryCode, "ST1"));
        chapters.WaitForAssertion(() => Assert.Equal(3, chapters.FindAll(".story-card-title").Count));
        Assert.Equal("Chapter Two: The Request", chapters.FindAll(".story-card-title")[1].TextContent);
        chapters.FindAll(".story-card-title")[1].Click();
        // The chapter title travels URL-escaped in the c parameter, with the space as %20 and the
        // colon as %3A.
        chapters.WaitForAssertion(() => Assert.EndsWith("/stories/ST1?c=Chapter%20Two%3A%20The%20Request", Url));
        // A card's Explore link opens its chapter, and its click stops there.
        var explore = chapters.FindAll(".card-footer a")[0];
        // The stoppropagation attribute keeps the Explore click from also firing the card's own
        // click handler.
        Assert.True(explore.HasAttribute("blazor:onclick:stoppropagation"));
        explore.Click();
        // Contains is used because only the start of the first chapter's title is checked.
        Assert.Contains("/stories/ST1?c=Chapter%20One", Url);
    }

    [Fact]
    public async Task ReadsChapterByChapterAndGoesFullScreen()
    {
        await SignInAsSamAsync();
        var menu = Render<NavMenu>();
        var page = Read("/stories/ST1?c=Chapter%20Two%3A%20The%20Request", "ST1");
        page.WaitForAssertion(() => Assert.Equal("Chapter Two: The Request", page.Find("h4.m-4").TextContent.Trim()));
        // Opening a story collapses the sidebar in the separately rendered NavMenu.
        menu.WaitForAssertion(() => Assert.Contains("sidebar-collapsed", menu.Find("ul").ClassName));
        // The second argument is the content address. It ends with the story code and chapter
        // title lowercased, with spaces turned into hyphens: ST1 with "Chapter Two: The Request"
        // gives st1-chapter-two:-the-request.
        page.WaitForAssertion(() => Assert.EndsWith("/content/st1-chapter-two:-the-request", (string)LastCall("jsHelper.replaceIFrameContent")[1]!));

        await page.Find("#next").ClickAsync(new());
        Assert.Equal("Chapter Three: Telling Someone", page.Find("h4.m-4").TextContent.Trim());
        // Chapter Three is the last of ST1's three chapters, so Next is disabled there.
        Assert.True(page.Find("#next").HasAttribute("disabled"));
        page.WaitForAssertion(() => Assert.EndsWith("/content/st1-chapter-three:-telling-someone", (string)LastCall("jsHelper.replaceIFrameContent")[1]!));
        await page.Find("#prev").ClickAsync(new());
        Assert.Equal("Chapter Two: The Request", page.Find("h4.m-4").TextContent.Trim());

        await page.Find("#fullScreen").ClickAsync(new());
        // Full screen is requested for the element with the id storyPageContent.
        Assert.Equal("storyPageContent", LastCall("jsHelper.showFullScreen")[0]);
    }

    [Fact]
    public async Task WithoutAChapterTheFirstShowsAndFullScreenOnlyWhereAllowed()
    {
        await SignInAsSamAsync();
        // With no c parameter, the page falls back to the story's first chapter.
        var page = Read("/stories/ST2", "ST2");
        page.WaitForAssertion(() => Assert.Equal("Part One: Left Out", page.Find("h4.m-4").TextContent.Trim()));
        Assert.True(page.Find("#prev").HasAttribute("disabled"));
        // Unlike ST1, ST2 renders no full-screen button.
        Assert.Empty(page.FindAll("#fullScreen"));
    }

    [Fact]
    public async Task ARoleWithoutStoriesCannotReadOne()
    {
        await SignInAsync("eli@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var page = Read("/stories/ST1?c=Chapter%20Two%3A%20The%20Request", "ST1");
        // Without story access, both the reading page and the chapters page show the generic
        // error, and no iframe is rendered.
        page.WaitForAssertion(() => Assert.Equal("An error occurred.", page.Find(".validation-message").TextContent));
        Assert.Empty(page.FindAll("iframe"));
        var chapters = RenderPage<StoryChapters>(p => p.Add(x => x.StoryCode, "ST1"));
        chapters.WaitForAssertion(() => Assert.Equal("An error occurred.", chapters.Find(".validation-message").TextContent));
    }
}
