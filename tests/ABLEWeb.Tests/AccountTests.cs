using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using ABLEWeb.Pages.Account;
using ABLEWeb.Services;
using ABLEWeb.StandIn;
using System.Text.Json.Nodes;
using AngleSharp.Dom;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace ABLEWeb.Tests;

/// <summary>
/// The account page and its role modal with the real services against the stand-in back end.
/// </summary>
public class AccountTests : AppTest
{
    /// <summary>
    /// Picking the current role reads the organisations from the signed-in claims, so it has to run
    /// after SignInAsync; roles.First throws if no organisation has the given pin. With no pin, no
    /// role is made current. Waiting for #userJoinDate means the page's data has rendered before
    /// the caller queries it.
    /// </summary>
    private async Task<IRenderedComponent<CascadingBlazoredModal>> OpenAccountAsync(string email, string password, string parentCode, ABLEVersion version, string? currentPin = null)
    {
        await SignInAsync(email, password, parentCode, version);
        if (currentPin is not null)
        {
            var roles = await Services.GetRequiredService<IAuthService>().GetClaimAsync(x => x.Organisations);
            await Services.GetRequiredService<IOrganisationService>().SetCurrentOrganisationAndRoleAsync(new OrganisationManagementDto(roles.First(x => x.PinCode == currentPin)));
        }

        Services.GetRequiredService<NavigationManager>().NavigateTo("account");
        var page = RenderPage<Account>();
        page.WaitForElement("#userJoinDate");
        return page;
    }

    /// <summary>
    /// Last throws when no dialog is open, so callers read it inside WaitForAssertion, which
    /// retries until a modal appears.
    /// </summary>
    private static IElement Dialog(IRenderedComponent<CascadingBlazoredModal> page) => page.FindAll("[role=dialog]").Last();

    /// <summary>Clicks the button with that text, in the top dialog when one is open.</summary>
    private static void Click(IRenderedComponent<CascadingBlazoredModal> page, string text) => page.WaitForAssertion(() =>
        (page.FindAll("[role=dialog]").LastOrDefault()?.QuerySelectorAll("button") ?? page.FindAll("button")).First(x => x.TextContent.Trim() == text).Click());

    /// <summary>
    /// Only role cards inside .account-card are counted, so cards shown in a modal are left out;
    /// tests use it both for the count and for the card text.
    /// </summary>
    private static string[] Cards(IRenderedComponent<CascadingBlazoredModal> page) => page.FindAll(".account-card .account-role-card").Select(x => x.TextContent).ToArray();

    [Fact]
    public async Task ShowsTheUserTheirProfilesAndTheTerms()
    {
        // Pin 2222 is Taylor's Teacher role, so Teacher becomes the active card and the other role
        // appears as a second card.
        var page = await OpenAccountAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3, currentPin: "2222");

        page.WaitForAssertion(() => Assert.Contains("Taylor Teacher", page.Markup));
        Assert.Contains("taylor@riverside.example", page.Markup);
        // The expected date comes from the user's stored createdTime, formatted "d MMMM yyyy" the
        // same way the page formats it, so the check does not depend on fixed seed values.
        var joined = DateTime.Parse(ApiStore.Str(Server.Data.Apis["ABLE3"].UserByEmail("taylor@riverside.example"), "createdTime")!);
        Assert.Contains($"Joined Riverside Academy on {joined:d MMMM yyyy}", page.Find("#userJoinDate").TextContent);
        Assert.Contains("Teacher", page.Find(".active-role-card").TextContent);
        Assert.Equal(2, Cards(page).Length);

        // The link just after the active role card opens the terms. The dialog must offer no
        // Accept button here.
        page.Find(".active-role-card + .row a").Click();
        page.WaitForAssertion(() => Assert.Contains("Terms and Conditions", Dialog(page).TextContent));
        Assert.DoesNotContain(Dialog(page).QuerySelectorAll("button"), x => x.TextContent == "Accept");
    }

    [Fact]
    public async Task AddsAChildOrganisationRoleAfterAWrongPin()
    {
        // With no role at all, the page insists on the "Add Role" modal.
        Server.Data.Apis["ABLE4"].UserByEmail("sam@northshire.example")!["organisations"] = new JsonArray();
        // The user's organisations were emptied before sign-in, so the page opens with no role at
        // all.
        var page = await OpenAccountAsync("sam@northshire.example", "Northshire1", "NORTHSHIRE", ABLEVersion.ABLE4);

        page.WaitForElement("#add-role-container select").Change("NS-ELMFIELD");
        // The forced Add Role modal has no close button, so the user can't dismiss it without
        // adding a role.
        Assert.Empty(Dialog(page).QuerySelectorAll(".blazored-modal-close"));
        page.Find("#add-role-container input").Change("9999");
        page.Find("#add-role-container form").Submit();
        // The wrong pin 9999 leaves the form open with "Invalid code.", and the same form is then
        // retried with 4321.
        page.WaitForAssertion(() => Assert.Contains("Invalid code.", page.Find("#add-role-container").TextContent));

        page.Find("#add-role-container input").Change("4321");
        page.Find("#add-role-container form").Submit();
        page.WaitForAssertion(() => Assert.Contains(Cards(page), x => x.Contains("Elmfield Primary") && x.Contains("Student") && x.Contains("Select")));
        // The forced prompt opens once a visit: "Role added." is the only box left open.
        page.WaitForAssertion(() => Assert.Contains("Role added.", Assert.Single(page.FindAll("[role=dialog]")).TextContent));
        // The back end now holds exactly one organisation for Sam, the one just added.
        Assert.Single(Server.Data.Apis["ABLE4"].UserByEmail("sam@northshire.example")!["organisations"]!.AsArray());
    }

    [Fact]
    public async Task SelectsThenSwitchesTheActiveRoleAndGoesHome()
    {
        // Two roles and none active: the page insists on the "Select a Role" modal.
        var page = await OpenAccountAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);
        // No currentPin is passed, so the page opens without an active role.
        page.WaitForAssertion(() => Assert.Equal("Select a Role", Dialog(page).QuerySelector(".blazored-modal-title")!.TextContent));
        Dialog(page).QuerySelectorAll(".account-role-card").First(x => x.TextContent.Contains("Teacher")).QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.Contains("Teacher is now your active role.", Dialog(page).TextContent));
        Click(page, "OK");
        page.WaitForAssertion(() => Assert.EndsWith("/home", Url));
        // The chosen role is kept in session storage under "currentRole"; Teacher's pin is 2222.
        Assert.Equal("2222", Browser.Session<OrganisationManagementDto>("currentRole")!.PinCode);

        // After the move to /home the page is rendered again, to switch from the now active
        // Teacher role to Parent (pin 3333).
        page = RenderPage<Account>();
        page.WaitForAssertion(() => page.FindAll(".account-role-card").First(x => x.TextContent.Contains("Parent")).QuerySelector("button")!.Click());
        page.WaitForAssertion(() => Assert.Contains("Parent is now your active role.", Dialog(page).TextContent));
        Click(page, "OK");
        page.WaitForAssertion(() => Assert.Equal("3333", Browser.Session<OrganisationManagementDto>("currentRole")!.PinCode));
    }

    [Fact]
    public async Task RemovesAnInactiveRoleButNotTheActiveOne()
    {
        var page = await OpenAccountAsync("taylor@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3, currentPin: "2222");

        // The active card offers no remove button.
        var active = page.FindAll(".account-role-card").Single(x => x.TextContent.Contains("Teacher"));
        // The active card shows no Remove button, so the active role can't be removed from its own
        // card.
        Assert.DoesNotContain(active.QuerySelectorAll("button"), x => x.TextContent == "Remove");

        // Removing Parent takes two clicks: the card's Remove, then "Remove Role" in the
        // confirmation dialog.
        page.FindAll(".account-role-card").Single(x => x.TextContent.Contains("Parent")).QuerySelectorAll("button").Single(x => x.TextContent == "Remove").Click();
        Click(page, "Remove Role");
        page.WaitForAssertion(() => Assert.Contains("Role removed.", Dialog(page).TextContent));
        page.WaitForAssertion(() => Assert.Contains("Teacher", Assert.Single(Cards(page))));
        // The stored organisations keep only Teacher's pin, which shows that the removal reached
        // the back end.
        var stored = Server.Data.Apis["ABLE3"].UserByEmail("taylor@riverside.example")!["organisations"]!.AsArray();
        Assert.Equal("2222", ApiStore.Str(Assert.Single(stored), "pinCode"));
    }

    [Fact]
    public async Task ResetsThePasswordAfterConfirmation()
    {
        var page = await OpenAccountAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);

        Click(page, "Reset Password");
        Click(page, "Send Email");
        page.WaitForAssertion(() => Assert.Contains("Please check your email", Dialog(page).TextContent));
        // The back end records the request in its passwordResetRequests list under the user's
        // email.
        Assert.Contains(Server.Data.Apis["ABLE3"].List("passwordResetRequests"), x => ApiStore.Str(x, "email") == "alex@riverside.example");
    }

    [Fact]
    public async Task DeletesTheAccountAndSignsOut()
    {
        var page = await OpenAccountAsync("alex@riverside.example", "Riverside1", "RIVERSIDE", ABLEVersion.ABLE3);

        Click(page, "Delete Account");
        Click(page, "Delete");
        // After deletion the app goes to the base URI, the back end no longer has the user, and no
        // tokens remain in session storage.
        page.WaitForAssertion(() => Assert.Equal(Services.GetRequiredService<NavigationManager>().BaseUri, Url));
        Assert.Null(Server.Data.Apis["ABLE3"].UserByEmail("alex@riverside.example"));
        Assert.Null(Browser.Session<AuthTokens?>("tokens"));
    }
}
