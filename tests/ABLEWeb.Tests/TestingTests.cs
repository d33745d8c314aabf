using System.Text.Json.Nodes;
using ABLEWeb.Common.Enums;
using ABLEWeb.Pages.Certificates;
using ABLEWeb.Pages.DigitalTest;
using ABLEWeb.Pages.QuickQuiz;
using ABLEWeb.StandIn;
using Blazored.Modal;

namespace ABLEWeb.Tests;

/// <summary>
/// Quick quizzes, digital tests and test results: the real pages and services against the stand-in.
/// Alex (Riverside Pupil) has not completed "Safe and Sound Online", whose digital test is mandatory.
/// </summary>
public class TestingTests : AppTest
{
    /// <summary>
    /// Each access reads the "ABLE3" store again. Tests read expected data from it and add rows to
    /// it.
    /// </summary>
    private ApiStore Able3 => Server.Data.Apis["ABLE3"];

    private Task SignInAlexAsync() => SignInAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);

    /// <summary>
    /// Find throws while no dialog is open. Inside WaitForAssertion that makes bUnit retry until
    /// the modal renders.
    /// </summary>
    private static string Dialog(IRenderedComponent<CascadingBlazoredModal> page) => page.Find("[role=dialog]").TextContent;

    [Fact]
    public async Task QuickQuizzesListsTheRolesQuizzesAndTheirCarousel()
    {
        await SignInAlexAsync();
        var page = RenderPage<QuickQuizzes>();

        // Both titles must appear, in this order, before the carousel is checked.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Safe and Sound Online", "Searching the Web" }, page.FindAll(".quiz-card-title").Select(x => x.TextContent)));
        page.WaitForAssertion(() => Assert.Contains("Quick quiz", page.Find(".privevio-carousel-container").TextContent));
        // The card's "Take Quick Quiz" link stops its click there, so the card does not raise it again.
        Assert.All(page.FindAll(".card-footer a"), x => Assert.True(x.HasAttribute("blazor:onclick:stoppropagation")));
        // Two levels above the second title is the card itself. Clicking it opens that quiz, whose
        // route carries R-SKILL1 and M1.
        await page.FindAll(".quiz-card-title")[1].ParentElement!.ParentElement!.ClickAsync(new());
        Assert.EndsWith("/quickquizzes/R-SKILL1/M1", Url);
    }

    [Fact]
    public async Task QuickQuizLocksAnswersShowsFeedbackAndLeadsToTheLockedTest()
    {
        await SignInAlexAsync();
        // The question pool is kept so that each shown question can be matched by its text to its
        // stored answer and explanation.
        var pool = Able3.Root["questions"]!["r-safe1-quiz"]!["confidenceTestQuestions"]!.AsArray();
        var page = RenderPage<QuickQuiz>(p => p.Add(x => x.CourseCode, "R-SAFE1").Add(x => x.ModuleCode, "M1"));

        // The group's total-quiz-questions (4) of a pool of 6.
        var asked = new List<string>();
        // Each round checks the "n/4" counter and that Next stays disabled before any answer. It
        // then clicks True and then False to show that the first answer is kept.
        while (asked.Count < 4)
        {
            page.WaitForAssertion(() => Assert.Equal($"{asked.Count + 1}/4", page.Find(".quiz-question-total-text").TextContent));
            Assert.True(page.Find("#next").HasAttribute("disabled"));
            string question = page.Find(".quiz-question-text").TextContent;
            asked.Add(question);
            // Single throws if the shown text is missing from the pool or appears in it twice, so
            // this also checks that questions come from this pool.
            JsonNode entry = pool.Single(x => (string)x!["question"]! == question)!;
            await page.Find(".true-button").ClickAsync(new());
            await page.Find(".false-button").ClickAsync(new());

            // The first answer stays: only True is coloured, with the feedback for it.
            Assert.NotEqual(string.Empty, page.Find(".true-button").GetAttribute("style"));
            Assert.Equal(string.Empty, page.Find(".false-button").GetAttribute("style"));
            Assert.Equal((string)entry["explanation"]!, page.Find(".quiz-answer-text").TextContent);
            // True was the kept answer, so the gif follows the stored answer: if the answer is
            // true, True was right and the correct_answer gif is expected.
            string gif = (bool)entry["answer"]! ? "correct_answer" : "wrong_answer";
            Assert.Contains(gif, page.Find(".quiz-gif-sizing").GetAttribute("src"));
            page.Find("#next").Click(); // the last one waits on the modal it opens
        }

        // Four distinct texts prove that no question was asked twice in one run.
        Assert.Equal(4, asked.Distinct().Count());
        page.WaitForAssertion(() => Assert.Contains("Quick Quiz Complete!", Dialog(page)));
        page.FindAll("[role=dialog] button").Single(x => x.TextContent == "Take Digital Test").Click();
        page.WaitForAssertion(() => Assert.Contains("Digital Test Locked", Dialog(page)));
        // Alex's module is not complete, so the lock message appears and the browser stays at the
        // root URL.
        Assert.EndsWith("/", Url);
    }

    [Fact]
    public async Task DigitalTestsLocksAMandatoryTestUntilItsModuleIsComplete()
    {
        await SignInAlexAsync();
        var page = RenderPage<DigitalTests>();

        // Before any progress is recorded, the mandatory test shows a padlock.
        page.WaitForElement(".padlock-icon");
        page.Find(".course-card-title").Click();
        page.WaitForAssertion(() => Assert.Contains("Digital Test Locked", Dialog(page)));
        await page.Find(".blazored-modal-close").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("[role=dialog]")));
        // The carousel button must give the same lock message as the card.
        page.Find(".privevio-carousel-button").Click();
        page.WaitForAssertion(() => Assert.Contains("Digital Test Locked", Dialog(page)));
        await page.Find(".blazored-modal-close").ClickAsync(new());
        // The card's own "Take Test" link opens one message, not one for it and one for the card: it
        // stops the click there (bUnit drops the card's handler once the page re-renders, so it is read).
        page.Find(".card-footer a").Click();
        // Assert.Single fails if the click reached both the link and the card and opened two
        // dialogs.
        page.WaitForAssertion(() => Assert.Contains("Digital Test Locked", Assert.Single(page.FindAll("[role=dialog]")).TextContent));
        Assert.True(page.Find(".card-footer a").HasAttribute("blazor:onclick:stoppropagation"));

        // A completed M1 progress row for u3-alex is what unlocks the test.
        Able3.Array("progress").Add(new JsonObject
        {
            ["userId"] = "u3-alex", ["courseGroup"] = "safety", ["courseCode"] = "R-SAFE1",
            ["progress"] = new JsonArray(new JsonObject { ["moduleCode"] = "M1", ["role"] = "Pupil", ["completedPages"] = new JsonArray(), ["completed"] = true }),
        });
        // A carousel test of a course the page does not list (no digital test for a pupil).
        Able3.List("carousels").Single(x => (string?)x["id"] == "DigitalTests-safety")["items"]!.AsArray().Add(new JsonObject
        {
            ["title"] = "Searching test", ["backgroundImageUrl"] = "/images/tile_placeholder.png", ["button"] = new JsonObject { ["title"] = "Search" },
            ["metadata"] = new JsonObject { ["type"] = "DigitalTest", ["courseCode"] = "R-SKILL1", ["moduleCode"] = "M1" },
        });
        // The page is rendered again so that it loads the added progress and carousel item.
        page = RenderPage<DigitalTests>();
        await page.WaitForElement(".course-card-title").ClickAsync(new());
        Assert.Empty(page.FindAll(".padlock-icon"));
        // With the padlock gone, the card navigates straight to the test with retake=False.
        Assert.EndsWith("/digitaltests/R-SAFE1/M1?retake=False", Url);

        // It opens as the carousel opens it.
        await page.FindAll(".k-carousel-page")[1].ClickAsync(new());
        // The second carousel page holds the added item. Its button navigates by the course and
        // module codes in the item's metadata.
        await page.Find(".privevio-carousel-button").ClickAsync(new());
        Assert.EndsWith("/digitaltests/R-SKILL1/M1?retake=False", Url);
    }

    [Fact]
    public async Task DigitalTestShowsAFailedScoreThenStoresAndShowsAPass()
    {
        await SignInAlexAsync();
        // Right answers are kept in question order, so index i - 1 serves the inputs named i.
        var rightAnswers = Able3.Root["questions"]!["r-safe1-test"]!["digitalTestQuestions"]!.AsArray().Select(x => (string)x!["rightAnswer"]!).ToList();
        var page = RenderPage<DigitalTest>(p => p.Add(x => x.CourseCode, "R-SAFE1").Add(x => x.ModuleCode, "M1"));

        await page.WaitForElement("form").SubmitAsync();
        // An empty submit gives one "Please answer this question." message for each of the four
        // questions.
        Assert.Equal(4, page.FindAll(".validation-message").Count(x => x.TextContent == "Please answer this question."));

        // The first option of each question: only the last one is right.
        for (int i = 1; i <= 4; i++)
        {
            var first = page.FindAll($"input[name='{i}']")[0];
            await first.ChangeAsync(new() { Value = first.GetAttribute("value") });
        }
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Not passed", page.Find(".card-body").TextContent));
        // One right answer out of four shows as 25%.
        Assert.Equal("25%", page.Find(".inside-circle").TextContent);

        // The result card's button returns to the form for another attempt.
        await page.Find(".card-body button").ClickAsync(new());
        for (int i = 1; i <= 4; i++)
        {
            // Each right answer is picked by matching the input's value to the stored rightAnswer.
            await page.Find($"input[name='{i}'][value='{rightAnswers[i - 1]}']").ChangeAsync(new() { Value = rightAnswers[i - 1] });
        }
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Congratulations!", Dialog(page)));
        // Closed with its cross, the message still leaves the result in place of the form.
        page.Find("[role=dialog] .blazored-modal-close").Click();

        page.WaitForAssertion(() => Assert.Equal("100%", page.Find(".inside-circle").TextContent));
        Assert.Contains("Passed", page.Find(".card-body").TextContent);
        Assert.Empty(page.FindAll("form"));
        // Both attempts are stored, in submission order: the failed 25 and then the passing 100.
        Assert.Equal(new[] { 25, 100 }, Able3.List("results").Where(x => (string?)x["userId"] == "u3-alex").Select(x => (int)x["score"]!));
    }

    [Fact]
    public async Task CertificatesListsResultsInEachSortOrder()
    {
        await SignInAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);
        // Beside Sam's two Healthy Minds attempts (67 five days ago, 33 six days ago).
        foreach (var (code, name, score, cpd, days) in new[] { ("OS101", "Staying Safe Online", 100, true, 8), ("OS102", "Social Media Smarts", 50, false, 1) })
        {
            AddSamsResult(code, name, score, cpd, days);
        }
        var page = RenderPage<Certificates>();
        // Each card reads as its title followed by the last word of the line after it, the score,
        // for example "Healthy Minds 67%".
        string[] Cards() => page.FindAll(".card-title").Select(x => $"{x.TextContent} {x.NextElementSibling!.TextContent.Split(' ')[^1]}").ToArray();

        // The default order follows the ascending day counts 1, 5, 6 and 8.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Social Media Smarts 50%", "Healthy Minds 67%", "Healthy Minds 33%", "Staying Safe Online 100%" }, Cards()));
        await page.Find("#sorter").ChangeAsync(new() { Value = "Certified" });
        // Staying Safe Online, the one added result with cpd true, comes first, and Social Media
        // Smarts, added with false, comes last. The two Healthy Minds cards keep their default
        // order.
        Assert.Equal(new[] { "Staying Safe Online 100%", "Healthy Minds 67%", "Healthy Minds 33%", "Social Media Smarts 50%" }, Cards());
        await page.Find("#sorter").ChangeAsync(new() { Value = "Course" });
        // Sorted by course name, the two Healthy Minds cards stay as 67 then 33.
        Assert.Equal(new[] { "Healthy Minds 67%", "Healthy Minds 33%", "Social Media Smarts 50%", "Staying Safe Online 100%" }, Cards());
        await page.Find("#sorter").ChangeAsync(new() { Value = "Score" });
        // Sorted by score, highest first: 100, 67, 50, 33.
        Assert.Equal(new[] { "Staying Safe Online 100%", "Healthy Minds 67%", "Social Media Smarts 50%", "Healthy Minds 33%" }, Cards());
    }

    [Fact]
    public async Task CertificatesWithoutResultsShowsNoTestResults()
    {
        await SignInAlexAsync();
        var page = RenderPage<Certificates>();

        page.WaitForAssertion(() => Assert.Contains("You haven't completed any tests yet", page.Find("#no-results").TextContent));
        // With no results, the sorter is not rendered at all.
        Assert.Empty(page.FindAll("#sorter"));
    }
}
