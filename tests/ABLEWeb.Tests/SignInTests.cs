/*
 * Drives the Login page end to end. SubmitLogin renders the page, picks an organisation from the
 * typeahead, fills in the email and password, and submits the form. Each test then checks the
 * outcome through the page's URL and the tokens kept in the browser session.
 */
using ABLEWeb.Models;
using ABLEWeb.Pages.Login;
using Blazored.Modal;

namespace ABLEWeb.Tests;

/// <summary>
/// Sign in: the Login page with the real services against the stand-in back end.
/// </summary>
public class SignInTests : AppTest
{
    private IRenderedComponent<CascadingBlazoredModal> SubmitLogin(string organisation, string email, string password)
    {
        var page = RenderPage<Login>();
        page.WaitForElement(".blazored-typeahead input").Input(organisation);
        // The results list appears only after the input, so the test waits for it, then chooses
        // the entry with a mouse-down rather than a click.
        page.WaitForElement(".blazored-typeahead-results li").MouseDown();
        page.Find("#loginUsername").Change(email);
        page.Find(".password-field input").Change(password);
        page.Find("form").Submit();
        return page;
    }

    [Fact]
    public void SignsInAndStoresTheTokens()
    {
        var page = SubmitLogin("Riverside", "alex@riverside.example", "Riverside1");

        page.WaitForAssertion(() => Assert.EndsWith("/home", Url));
        AuthTokens tokens = Browser.Session<AuthTokens>("tokens");
        Assert.False(string.IsNullOrEmpty(tokens.AccessToken));
        Assert.False(string.IsNullOrEmpty(tokens.RefreshToken));
    }

    [Fact]
    public void WrongPasswordShowsTheServersError()
    {
        var page = SubmitLogin("Riverside", "alex@riverside.example", "wrong");

        page.WaitForAssertion(() => Assert.Contains("Incorrect email or password.", page.Find("[role=dialog]").TextContent));
        // A failed sign-in leaves no tokens in the session.
        Assert.Null(Browser.Session<AuthTokens?>("tokens"));
    }
}
