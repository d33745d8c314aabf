/*
 * Serves the login page at the site root on top of a splash-page base class that supplies the view
 * model, its EditContext, the organisation list, the load status and domain selection. Until the
 * base reports a successful load, a spinner is shown. After that an EditForm renders an
 * organisation picker (only when there is more than one organisation), then the email and password
 * fields and a submit button, all bound to the view model. Submitting validates the form and finds
 * the selected organisation's version. It then logs in through the auth service and, on success,
 * may fix the current organisation before navigating to the home route.
 */
using System.Linq.Expressions;
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Pages.Login;

[Route("/")]
public class Login : SplashPageWithDomainSelector<LoginAttemptDto>
{
    #region Dependency Injection

    [Inject] private IModalService ModalService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    #endregion

    /// <summary>
    /// True while LogUserInAsync is running. It feeds the submit button's disabled attribute, so a
    /// render that happens while the login call is awaited shows the button greyed out.
    /// </summary>
    private bool LoggingIn { get; set; }

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-12");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ableLogin");
        // LoadSuccess comes from the base class. The form and its bindings to Organisations and
        // ViewModel are only built once it is true, and the spinner takes the same place until
        // then.
        if (LoadSuccess)
        {
            builder.OpenComponent<EditForm>(6);
            builder.AddAttribute(7, "EditContext", EditContext);
            builder.AddAttribute(8, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, LogUserInAsync));
            // The EditContext argument that EditForm passes to its child content is ignored.
            // BuildLoginForm reads the page's own ViewModel and Organisations directly.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(_ => BuildLoginForm));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ShieldSpinner>(10);
            builder.AddAttribute(11, "Class", "shield-spinner-login");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers restart at 0 because this runs as a separate render fragment. When the
    /// organisation block is absent, its numbers 2 to 15 are skipped rather than reused, so the
    /// email, password and button frames keep the same sequence numbers in both layouts.
    /// </summary>
    private void BuildLoginForm(RenderTreeBuilder builder)
    {
        // Applies the ViewModel's data-annotation rules, so that EditContext.Validate in
        // LogUserInAsync and the ValidationMessage components below report them.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.AddMarkupContent(1, "<div class=\"text-start mt-2 mb-4\"><h3 class=\"labelStyle\">Login</h3></div>");

        // organisation selector, only when there is a choice to make
        if (Organisations != null && Organisations.Count > 1)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col form-group text-start");
            builder.AddMarkupContent(6, "<label class=\"form-group\">Select your app</label>");
            builder.OpenComponent<OrganisationSearch>(7);
            builder.AddAttribute(8, "Organisations", Organisations);
            builder.AddAttribute(9, "Value", ViewModel.ParentOrganisationCode);
            // ValueExpression tells the EditContext which field the picker edits, so validation
            // state and the message added after it attach to ParentOrganisationCode.
            builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.ParentOrganisationCode));
            // A selection goes through the base class's SelectDomainAsync rather than assigning
            // ParentOrganisationCode here.
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, SelectDomainAsync));
            builder.AddAttribute(12, "Styling", "textboxCSS");
            builder.AddAttribute(13, "Placeholder", "e.g. Privevio Safeguarding Group");
            builder.CloseComponent();
            AddValidationMessage(builder, 14, () => ViewModel.ParentOrganisationCode);
            builder.CloseElement();
            builder.CloseElement();
        }

        // email
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "row");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col form-group text-start");
        builder.AddMarkupContent(20, "<label class=\"form-group\">Email Address</label>");
        builder.OpenComponent<InputText>(21);
        builder.AddAttribute(22, "id", "loginUsername");
        builder.AddAttribute(23, "class", "textboxCSS");
        builder.AddAttribute(24, "placeholder", "Enter your email");
        builder.AddAttribute(25, "Value", ViewModel.Email);
        // The lambda only stores the typed value. The ValueExpression on the next line is what
        // links this input to validation of Email.
        builder.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ViewModel.Email = value; }));
        builder.AddAttribute(27, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.Email));
        builder.CloseComponent();
        AddValidationMessage(builder, 28, () => ViewModel.Email);
        builder.CloseElement();
        builder.CloseElement();

        // password
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "row");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col");
        builder.AddMarkupContent(34,
            "<div class=\"row\"><div class=\"col text-start\"><label class>Password</label></div>" +
            "<div class=\"col text-end\"><a class=\"btn btn-link\" href=\"resetpassword\">Forgotten password?</a></div></div>");
        // Unlike the email input, the password field receives no ValueExpression. Its value
        // reaches the view model only through ValueChanged.
        builder.OpenComponent<PasswordField>(35);
        builder.AddAttribute(36, "Value", ViewModel.Password);
        builder.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ViewModel.Password = value; }));
        builder.CloseComponent();
        AddValidationMessage(builder, 38, () => ViewModel.Password);
        builder.CloseElement();
        builder.CloseElement();

        // submit and register link
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "row");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "col form-group text-center");
        builder.OpenElement(44, "div");
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "submit");
        builder.AddAttribute(47, "class", "btn btn-main btn-block mb-1 mt-3 loginSubmissionButton");
        builder.AddAttribute(48, "style", "padding:8px");
        builder.AddAttribute(49, "disabled", LoggingIn);
        builder.AddContent(50, "Login");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(51, "p");
        builder.AddAttribute(52, "style", "font-size: 16px");
        builder.AddContent(53, "Don't have an account? ");
        builder.OpenElement(54, "a");
        builder.AddAttribute(55, "class", "btn-link");
        builder.AddAttribute(56, "href", "register");
        builder.AddContent(57, "Register here");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses two sequence numbers, sequence and sequence + 1, for the component and its For
    /// attribute. Callers leave a gap of two, for example 14 and 15 before the email block starts
    /// at 16, so that no numbers collide.
    /// </summary>
    private static void AddValidationMessage(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field)
    {
        builder.OpenComponent<ValidationMessage<string>>(sequence);
        builder.AddAttribute(sequence + 1, "For", field);
        builder.CloseComponent();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Raises LoggingIn and attempts a login only if the form validates. An invalid form falls
    /// straight through to clearing the flag again.
    /// </summary>
    private async Task LogUserInAsync()
    {
        LoggingIn = true;

        if (EditContext.Validate())
        {
            bool loginSuccess = false;

            try
            {
                // Needs Organisations to be loaded and to contain the selected code, because First
                // throws InvalidOperationException when nothing matches.
                var version = Organisations!.First(x => x.Code == ViewModel.ParentOrganisationCode).ABLEVersion;
                await AuthService.LogInAsync(ViewModel, version);
                loginSuccess = true;
            }
            catch (HttpResponseException ex)
            {
                // An HttpResponseException is shown as a failure modal carrying the exception's
                // message. loginSuccess then stays false, so no claims are read and no navigation
                // happens.
                ModalHelperService.ShowActionResult(false, ex.Message);
            }

            if (loginSuccess)
            {
                // Reads the Organisations claim of the user who has just logged in, as a list of
                // organisation items.
                var userOrgs = await AuthService.GetClaimAsync<List<UserOrganisationListItem>>(x => x.Organisations);

                // default to single organisation if user only has one
                if (userOrgs is not null && userOrgs.Count() == 1)
                {
                    // With exactly one organisation, the user is placed straight into it. With
                    // none, or with several, no current organisation is set here.
                    var dto = new OrganisationManagementDto(userOrgs.First());
                    await OrganisationService.SetCurrentOrganisationAndRoleAsync(dto);
                }

                // Redirecting to App.razor in client-side (interactive WASM render-mode) state -
                // no Authorisation flow triggered - just load whatever is routed to, e.g. home page
                NavigationManager.NavigateTo("home");
            }
        }

        // Reached after an invalid form, after a handled failure, and after navigation has been
        // requested. This re-enables the submit button.
        LoggingIn = false;
    }

    #endregion
}
