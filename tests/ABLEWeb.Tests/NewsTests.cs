/*
 * Checks the latest news page for an ABLE3 organisation by comparing the titles it renders against
 * titles computed straight from the server's news store. Expected filters the stored items by
 * organisation, an optional category and a date test. Titles reads the rendered card titles, and
 * both lists are sorted so display order does not matter. The date-mode test drives the radio
 * inputs and the two Telerik date-time pickers through change events and checks how the custom
 * range keeps its start before its end. The last test opens one article by id and checks its
 * details, content frame, attachment buttons and the download call.
 */
using System.Globalization;
using ABLEWeb.Common.Enums;
using ABLEWeb.Pages.NewsBuilder;
using ABLEWeb.StandIn;
using Blazored.Modal;
using Telerik.Blazor.Components;

namespace ABLEWeb.Tests;

/// <summary>
/// Latest news: the list with its category and date filters, the table view, and reading an article.
/// </summary>
public class NewsTests : AppTest
{
    /// <summary>
    /// Waiting for the first card title means every caller starts with the news list loaded.
    /// </summary>
    private async Task<IRenderedComponent<CascadingBlazoredModal>> OpenLatestNewsAsync()
    {
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        var page = RenderPage<NewsBuilder>();
        page.WaitForElement("h5.card-title");
        return page;
    }

    /// <summary>
    /// Sorted with Order so the comparison with Expected ignores the order the page lists cards in.
    /// </summary>
    private static string[] Titles(IRenderedComponent<CascadingBlazoredModal> page) =>
        page.FindAll("h5.card-title").Select(x => x.TextContent.Trim()).Order().ToArray();

    /// <summary>Titles of Riverside's articles in the category whose local publish date passes the test.</summary>
    private string[] Expected(Func<DateTime, bool> test, string? category = null)
    {
        // The store is shared with the running server, so it is read under its Sync lock, and
        // ToArray runs inside the lock so nothing is enumerated after release.
        ApiStore store = Server.Data.Apis["ABLE3"];
        lock (store.Sync)
        {
            return store.List("news").Where(x => ApiStore.Str(x, "organisationCode") == "RIVERSIDE")
                .Where(x => category is null || x["categories"]!.AsArray().Any(c => (string?)c == category))
                .Where(x => test(DateTime.Parse(ApiStore.Str(x, "publishDate")!, CultureInfo.InvariantCulture)))
                .Select(x => ApiStore.Str(x, "title")!).Order().ToArray();
        }
    }

    /// <summary>
    /// Picks the radio input whose value is the mode name, for example input[value=ThisWeek], and
    /// fires its change event with that value.
    /// </summary>
    private static Task PickDateModeAsync(IRenderedComponent<CascadingBlazoredModal> page, string mode) => page.Find($"input[value={mode}]").ChangeAsync(new() { Value = mode });

    /// <summary>
    /// Index 0 is the start picker and 1 the end picker. The value is formatted as
    /// yyyy-MM-ddTHH:mm, so seconds are dropped.
    /// </summary>
    private static Task PickDateAsync(IRenderedComponent<CascadingBlazoredModal> page, int index, DateTime date) =>
        page.FindAll("input.k-datetimepicker")[index].ChangeAsync(new() { Value = date.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture) });

    [Fact]
    public async Task GridViewNarrowsByCategoryAndOpensAnArticle()
    {
        var page = await OpenLatestNewsAsync();
        // With no filter, every article of the organisation is shown.
        Assert.Equal(Expected(_ => true), Titles(page));
        // r-2 is the id of that article in the test data, and clicking its card navigates to its
        // article route.
        await page.FindAll(".card.interactive").Single(x => x.TextContent.Contains("Winter Concert Tickets")).ClickAsync(new());
        Assert.EndsWith("/latestnews/r-2", Url);

        // The only select is the category filter, and choosing Sport keeps items whose categories
        // include it.
        await page.Find("select").ChangeAsync(new() { Value = "Sport" });
        Assert.Equal(Expected(_ => true, "Sport"), Titles(page));
    }

    [Fact]
    public async Task TableViewShowsItsColumnsAndViewOpensTheArticle()
    {
        var page = await OpenLatestNewsAsync();
        await page.FindAll("button").Single(x => x.TextContent.Contains("Table View")).ClickAsync(new());

        // Only each header cell's first child node is compared, so anything after the label inside
        // a cell is ignored.
        Assert.Equal(["Title", "Categories", "Author", "Date", "Actions"], page.FindAll("th").Select(x => x.FirstChild!.TextContent.Trim()));
        // The row's first button is its View action, which opens the same article route as a card.
        await page.FindAll("tbody tr").Single(x => x.TextContent.Contains("Winter Concert Tickets")).QuerySelector("button")!.ClickAsync(new());
        Assert.EndsWith("/latestnews/r-2", Url);
    }

    [Fact]
    public async Task DateModesAndTheCustomRangeReset()
    {
        var page = await OpenLatestNewsAsync();
        DateTime today = DateTime.Today;
        // Start of the current week in the current culture. With Monday (1) as the first day and
        // today a Wednesday (3), (7 + 3 - 1) % 7 = 2 days back. Adding 7 keeps the result
        // non-negative when today's number is below the first day: Sunday (0) gives (7 + 0 - 1) %
        // 7 = 6.
        DateTime weekStart = today.AddDays(-((7 + (int)today.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek) % 7));

        await PickDateModeAsync(page, "ThisWeek");
        // Only the lower bound is checked, so articles dated after today also count as this week.
        Assert.Equal(Expected(x => x.Date >= weekStart), Titles(page));
        await PickDateModeAsync(page, "ThisMonth");
        // Month and year together, so the same month of another year is excluded.
        Assert.Equal(Expected(x => x.Month == today.Month && x.Year == today.Year), Titles(page));
        await PickDateModeAsync(page, "ThisYear");
        Assert.Equal(Expected(x => x.Year == today.Year), Titles(page));
        await PickDateModeAsync(page, "All");
        Assert.Equal(Expected(_ => true), Titles(page));

        // Custom starts on the whole range; an end before the start resets the start, and vice versa.
        await PickDateModeAsync(page, "Custom");
        // Custom opens on a range that spans every article, so nothing is filtered yet.
        Assert.Equal(Expected(_ => true), Titles(page));
        // The pickers' opening values are kept so later resets can be compared against them.
        string earliest = page.FindAll("input.k-datetimepicker")[0].GetAttribute("value")!;
        string latest = page.FindAll("input.k-datetimepicker")[1].GetAttribute("value")!;
        // end is deliberately earlier than start, so each pick below leaves the range out of
        // order.
        DateTime end = DateTime.Now.AddDays(-10), start = DateTime.Now.AddDays(-5);
        // Setting only the end keeps articles up to that moment.
        await PickDateAsync(page, 1, end);
        Assert.Equal(Expected(x => x <= end), Titles(page));
        // The start (five days ago) now falls after the end (ten days ago), so the end resets to
        // its opening value and only the lower bound filters.
        await PickDateAsync(page, 0, start);
        Assert.Equal(latest, page.FindAll("input.k-datetimepicker")[1].GetAttribute("value"));
        Assert.Equal(Expected(x => x >= start), Titles(page));
        // An end before the start again resets the start to its opening value.
        await PickDateAsync(page, 1, end);
        Assert.Equal(earliest, page.FindAll("input.k-datetimepicker")[0].GetAttribute("value"));
        Assert.Equal(Expected(x => x <= end), Titles(page));

        // A cleared end date (the picker reports null) ends the range at the latest date.
        var endPicker = page.FindComponents<TelerikDateTimePicker<DateTime?>>()[1];
        // ValueChanged is invoked directly with null, as a cleared picker reports it, and runs on
        // the renderer's dispatcher through InvokeAsync.
        await endPicker.InvokeAsync(() => endPicker.Instance.ValueChanged.InvokeAsync(null));
        Assert.Equal(latest, page.FindAll("input.k-datetimepicker")[1].GetAttribute("value"));
        Assert.Equal(Expected(_ => true), Titles(page));
    }

    [Fact]
    public async Task ReadingAnArticleDownloadsItsAttachments()
    {
        await SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        // The article is rendered directly by id, without going through the list.
        var page = RenderPage<NewsContent>(x => x.Add(p => p.ArticleId, "r-2"));

        page.WaitForAssertion(() => Assert.Contains("Winter Concert Tickets", page.Find("h4.m-4").TextContent));
        Assert.Equal("Riverside Academy", page.Find(".organisation-tag-name").TextContent);
        Assert.Contains("By Mrs Green", page.Markup);
        Assert.Equal("Events", page.Find("span.text-main").TextContent);
        // The body is shown in an element whose src is the ABLE3 server's content URL for this
        // article id.
        Assert.Equal(new Uri(Server.ABLE3, "content/news-r-2").ToString(), page.Find("#newsArticleContent").GetAttribute("src"));

        var attachments = page.FindAll("input[type=button]");
        // The second name is shortened to its first 28 characters ("Winter concert ticket reques")
        // followed by "...".
        Assert.Equal(["Concert programme.txt", "Winter concert ticket reques..."], attachments.Select(x => x.GetAttribute("value")));
        await attachments[1].ClickAsync(new());
        // The download goes through jsHelper.downloadFile, with the attachment's absolute URL as
        // the first argument.
        Assert.Contains(Browser.Calls, x => x.Identifier == "jsHelper.downloadFile" && (string?)x.Args[0] == new Uri(Server.ABLE3, "content/concert-tickets.txt").ToString());

        // An id the store does not hold makes the page show the generic error text.
        var unknown = RenderPage<NewsContent>(x => x.Add(p => p.ArticleId, "no-such-article"));
        unknown.WaitForAssertion(() => Assert.Contains("An error occurred.", unknown.Markup));
    }
}
