using ABLEWeb.Common.Enums;
using ABLEWeb.Pages;
using ABLEWeb.Pages.OnlineSafetyNews;
using ABLEWeb.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using System.Text;

namespace ABLEWeb.Tests;

/// <summary>
/// Online safety news, and the External and Video pages its items open, against the stand-in.
/// </summary>
public class FeedTests : AppTest
{
    private static string Encode(string url) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(url));

    /// <summary>Goes to the address as the router would, with the route values as parameters.</summary>
    private IRenderedComponent<Blazored.Modal.CascadingBlazoredModal> Open<TPage>(string url, Action<ComponentParameterCollectionBuilder<TPage>> route)
        where TPage : IComponent
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return RenderPage(route);
    }

    [Fact]
    public async Task NewsIsNewestFirstAndOpensArticlesAndVideos()
    {
        await SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var menu = Render<NavMenu>();
        menu.WaitForAssertion(() => Assert.Contains(menu.FindAll("a"), x => x.TextContent.Trim() == "Online Safety News" && x.GetAttribute("href") == "onlinesafetynews"));

        var page = RenderPage<OnlineSafetyNews>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".online-safety-news-card").Count));
        Assert.Equal(["Is that app safe? A quick checklist", "Video: setting up two-step verification", "Spotting fake news"],
            page.FindAll(".online-safety-news-card-title-container").Select(x => x.TextContent));
        Assert.Equal(["Read Now", "Watch Now", "Read Now"], page.FindAll(".card-footer span").Select(x => x.TextContent.Trim()));
        page.WaitForAssertion(() => Assert.True(Browser.Called("jsHelper.fitText")));

        await page.FindAll("a.text-main")[0].ClickAsync(new());
        Assert.Matches(@"/external/[\w-]+\?t=Is%20that%20app%20safe", Url);
        string urlBase64 = new Uri(Url).AbsolutePath.Split('/').Last();
        var external = Open<External>(Url, p => p.Add(x => x.UrlBase64, urlBase64));
        external.WaitForAssertion(() => Assert.EndsWith("/content/rss-apps", external.Find("object").GetAttribute("data")));
        Assert.Equal("Is that app safe? A quick checklist", external.Find("h4").TextContent);

        await page.FindAll("a.text-main")[1].ClickAsync(new());
        Assert.EndsWith("/video/YouTube/twoStepDemo1?t=Video%3A+setting+up+two-step+verification", Url);
        var video = Open<Video>(Url, p => p.Add(x => x.Platform, "YouTube").Add(x => x.VideoId, "twoStepDemo1"));
        video.WaitForAssertion(() => Assert.Equal("https://www.youtube.com/embed/twoStepDemo1?rel=0", video.Find("iframe").GetAttribute("src")));
        Assert.Equal("Video: setting up two-step verification", video.Find("h4").TextContent);
    }

    [Fact]
    public async Task ErrorsShowOnThePage()
    {
        // A role without a feed: no menu item, and the page says so.
        await SignInAsync("eli@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        var menu = Render<NavMenu>();
        // The ABLE4 items come together, once the features have been asked for.
        menu.WaitForAssertion(() => Assert.Contains(menu.FindAll("a"), x => x.TextContent.Trim() == "Latest News"));
        Assert.DoesNotContain(menu.FindAll("a"), x => x.TextContent.Contains("Online Safety News"));
        var news = RenderPage<OnlineSafetyNews>();
        news.WaitForAssertion(() => Assert.Equal("Feature unavailable.", news.Find(".validation-message").TextContent));

        // A URL that is not http(s), and a platform that is not known.
        var external = Open<External>("/external/x", p => p.Add(x => x.UrlBase64, Encode("javascript:alert(1)")));
        external.WaitForAssertion(() => Assert.Equal("An error occurred.", external.Find(".validation-message").TextContent));
        Assert.Empty(external.FindAll("object"));
        var video = Open<Video>("/video/Vidzeal/abc", p => p.Add(x => x.Platform, "Vidzeal").Add(x => x.VideoId, "abc"));
        video.WaitForAssertion(() => Assert.Equal("An error occurred.", video.Find(".validation-message").TextContent));
        Assert.Empty(video.FindAll("iframe"));
    }
}
