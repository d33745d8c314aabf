/*
 * Renders a fixed terms-and-conditions text as HTML, and, only when ShowButtons is set, an Accept
 * button that closes the modal with an Ok result holding true and a Decline button that cancels
 * it. Without ShowButtons the component renders no controls of its own, so closing is left to
 * whatever hosts the modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Modals;

/// <summary>
/// Shows the app's terms and conditions. With ShowButtons, Accept closes the modal with an Ok
/// result and Decline cancels it; without, the terms are for reading only.
/// </summary>
public class TermsAndConditionsModal : Modal
{
    /// <summary>
    /// The constant is markup, not plain text: AddMarkupContent below renders its tags as real
    /// heading and list elements.
    /// </summary>
    private const string Terms =
        "<h5>Terms and Conditions</h5>" +
        "<p>By creating an account and using this app you agree to these terms.</p>" +
        "<ol>" +
        "<li>Your account is for your own use. Keep your password and role codes to yourself.</li>" +
        "<li>Your organisation gives you access to its courses, tests and content through the roles you add. It may remove that access at any time.</li>" +
        "<li>We keep your name, email address, roles and progress to run the app and to give your organisation your results and certificates.</li>" +
        "<li>Do not copy, share or misuse the content of the app.</li>" +
        "<li>You can delete your account at any time from the Account page; this removes it on every platform.</li>" +
        "<li>These terms may change; the current version is always shown here.</li>" +
        "</ol>";

    [Parameter]
    public bool ShowButtons { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "terms-and-conditions");
        builder.AddMarkupContent(2, Terms);
        builder.CloseElement();

        // False by default, so a caller that passes nothing gets the read-only view.
        if (ShowButtons)
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "btn btn-main w-100 mb-2");
            // The Ok result carries the boolean true, not a parameters object, so a caller reading
            // the result data gets a bool here, unlike the other modals.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ModalInstance.CloseAsync(Blazored.Modal.Services.ModalResult.Ok(true))));
            builder.AddContent(7, "Accept");
            builder.CloseElement();

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "btn btn-secondary w-100");
            // Cancelling rather than closing with a false result lets a caller tell Decline apart
            // from Accept by the result's cancelled state alone.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ModalInstance.CancelAsync()));
            builder.AddContent(12, "Decline");
            builder.CloseElement();
        }
    }
}
