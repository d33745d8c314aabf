/*
 * Builds and submits a Blazor password-reset request form. The base class supplies ViewModel,
 * EditContext, Organisations, SelectDomainAsync and the modal and preset services. The render tree
 * shows the form only once ViewModel is set, and shows an organisation picker only when more than
 * one organisation is listed. On submit, the form is validated and the chosen organisation's
 * ABLEVersion is looked up and sent with the model to AuthService. The outcome is shown in a
 * modal, and the Submitting flag disables the button while the request runs.
 */
using System.Linq.Expressions;
using ABLEWeb.Exceptions;
using ABLEWeb.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using ABLEWeb.Models;
using ABLEWeb.Services;

namespace ABLEWeb.Pages;

[Route("/resetpassword")]
public class ResetPassword : SplashPageWithDomainSelector<BeginResetPasswordDto>
{
    /// <summary>
    /// Sends the begin-reset request. SubmitAsync passes it the view model plus the selected
    /// organisation's ABLEVersion.
    /// </summary>
    [Inject]
    IAuthService AuthService { get; set; }

    /// <summary>
    /// Set true on entry to SubmitAsync and false at its end. It is bound to the submit button's
    /// disabled attribute so repeat clicks are blocked while a request is awaited.
    /// </summary>
    private bool Submitting;

    /// <summary>
    /// Hand-written render tree with fixed literal sequence numbers, so Blazor's diff can match
    /// frames across renders. The optional organisation block owns numbers 19–33, so showing or
    /// hiding it leaves the later frames' numbers unchanged.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-12");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ableLogin");

        // Until ViewModel is assigned, only the three empty wrapper divs are rendered.
        if (ViewModel != null)
        {
            // A null list or a single organisation hides the picker. For example, Count 1 gives
            // false, and Count 2 shows it.
            bool multipleOrganisations = Organisations != null && Organisations.Count > 1;

            builder.OpenComponent<EditForm>(6);
            builder.AddAttribute(7, "EditContext", EditContext);
            // OnSubmit is used rather than OnValidSubmit, so SubmitAsync always runs and performs
            // validation itself through EditContext.Validate.
            builder.AddAttribute(8, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
            // The lambda ignores its context argument and binds fields through the component's own
            // EditContext and ViewModel.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(10);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(11, "\n\n                    ");
                formBuilder.AddMarkupContent(12, "<div class=\"text-start mt-2 mb-4\"><h4 class=\"labelStyle\">Reset Password</h4></div>\n\n                    ");

                formBuilder.OpenElement(13, "p");
                formBuilder.AddAttribute(14, "class", "form-group text-start mb-3");
                formBuilder.AddAttribute(15, "style", "font-size: 18px; line-height: normal");
                formBuilder.AddMarkupContent(16, "\n                        Enter your ");
                // Inserts "organisation and" into the sentence only when the picker is shown.
                formBuilder.AddContent(17, multipleOrganisations ? "organisation and" : string.Empty);
                formBuilder.AddMarkupContent(18, " email address and we will\n                        send you an email with instructions to reset your password.\n                    ");
                formBuilder.CloseElement();

                if (multipleOrganisations)
                {
                    formBuilder.OpenElement(19, "div");
                    formBuilder.AddAttribute(20, "class", "row");
                    formBuilder.OpenElement(21, "div");
                    formBuilder.AddAttribute(22, "class", "col text-start form-group");
                    formBuilder.AddMarkupContent(23, "<label class=\"form-group\">Select your app</label>\n                                ");
                    formBuilder.OpenComponent<OrganisationSearch>(24);
                    formBuilder.AddAttribute(25, "Organisations", Organisations);
                    formBuilder.AddAttribute(26, "Value", ViewModel.ParentOrganisationCode);
                    // ValueExpression identifies the field for validation messages. ValueChanged
                    // goes to the base class's SelectDomainAsync instead of assigning
                    // ParentOrganisationCode directly.
                    formBuilder.AddAttribute(27, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.ParentOrganisationCode));
                    formBuilder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, SelectDomainAsync));
                    formBuilder.AddAttribute(29, "Styling", "textboxCSS");
                    formBuilder.AddAttribute(30, "Placeholder", "e.g. Example Organisation");
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(31, "\n                                ");
                    formBuilder.OpenComponent<ValidationMessage<string>>(32);
                    formBuilder.AddAttribute(33, "For", (Expression<Func<string>>)(() => ViewModel.ParentOrganisationCode));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }

                formBuilder.OpenElement(34, "div");
                formBuilder.AddAttribute(35, "class", "row");
                formBuilder.OpenElement(36, "div");
                formBuilder.AddAttribute(37, "class", "col text-start form-group");
                formBuilder.AddMarkupContent(38, "<label class=\"form-group\">Email address</label>\n                            ");
                formBuilder.OpenComponent<InputText>(39);
                formBuilder.AddAttribute(40, "id", "beginPasswordReset");
                formBuilder.AddAttribute(41, "class", "textboxCSS");
                formBuilder.AddAttribute(42, "placeholder", "Enter your email");
                formBuilder.AddAttribute(43, "Value", ViewModel.Email);
                // Two-way binding done by hand: each change is written straight into
                // ViewModel.Email.
                formBuilder.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.Email = value));
                formBuilder.AddAttribute(45, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.Email));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(46, "\n                            ");
                formBuilder.OpenComponent<ValidationMessage<string>>(47);
                formBuilder.AddAttribute(48, "For", (Expression<Func<string>>)(() => ViewModel.Email));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(49, "\n                    ");

                formBuilder.OpenElement(50, "div");
                formBuilder.AddAttribute(51, "class", "row");
                formBuilder.OpenElement(52, "div");
                formBuilder.AddAttribute(53, "class", "col text-center form-group mt-3");
                formBuilder.OpenElement(54, "button");
                formBuilder.AddAttribute(55, "type", "submit");
                formBuilder.AddAttribute(56, "class", "btn btn-main btn-block mb-1 loginSubmissionButton");
                // Blazor omits the disabled attribute when Submitting is false and renders it when
                // true.
                formBuilder.AddAttribute(57, "disabled", Submitting);
                formBuilder.AddMarkupContent(58, "\n                                Submit\n                            ");
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(59, "\n                            ");
                formBuilder.OpenElement(60, "p");
                formBuilder.AddAttribute(61, "style", "font-size: 16px");
                formBuilder.AddMarkupContent(62, "\n                                Back to login?\n                                ");
                formBuilder.OpenElement(63, "a");
                formBuilder.AddAttribute(64, "class", "btn-link");
                formBuilder.AddAttribute(65, "href", "/");
                formBuilder.AddMarkupContent(66, "\n                                    Click here\n                                ");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Flow: mark submitting, validate, resolve the organisation, call AuthService, then show
    /// success or the HTTP error message. On success it also stores the domain preset and clears
    /// the email.
    /// </summary>
    private async Task SubmitAsync()
    {
        Submitting = true;

        // Runs the DataAnnotations rules. If the model is invalid, nothing is sent and the
        // validation messages stay on the form.
        if (EditContext.Validate())
        {
            bool beginResetSuccessful = false;

            try
            {
                // Requires ParentOrganisationCode to equal the Code of an entry in Organisations.
                // Enumerable.First throws InvalidOperationException when nothing matches.
                var organisation = Organisations.First(x => x.Code == ViewModel.ParentOrganisationCode);
                var ableVersion = organisation.ABLEVersion;

                await AuthService.BeginResetPasswordAsync(ViewModel, ableVersion);

                beginResetSuccessful = true;
            }
            catch (HttpResponseException ex)
            {
                // Only HttpResponseException is handled here. Its message is shown as a failed
                // action and the success branch below is skipped.
                ModalHelperService.ShowActionResult(false, ex.Message);
            }

            // The flag lives outside the try, so the success modal and preset update run only when
            // BeginResetPasswordAsync returned without throwing.
            if (beginResetSuccessful)
            {
                ModalHelperService.ShowActionResult(true, "An email has been sent to this address, please follow the instructions within the email to reset your password.", "Email Sent");

                // Remembers the organisation that was used, then blanks the email so the next
                // render shows an empty field.
                await PresetService.SetDomainPresetAsync(ViewModel.ParentOrganisationCode);
                this.ViewModel.Email = string.Empty;
            }
        }

        // Reached whether validation passed or an HTTP error was shown, re-enabling the button on
        // the next render.
        Submitting = false;
    }
}
