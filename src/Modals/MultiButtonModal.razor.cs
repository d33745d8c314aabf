/*
 * Renders a modal body with a message paragraph and one button for each configured entry, and
 * closes the modal with an Ok result carrying whichever button the user clicked. OnParametersSet
 * rejects a null parameter object, a blank message and a button list that IsNullOrEmpty flags
 * before any render reads them, so BuildRenderTree can use Parameters without its own null checks.
 */
using MShortt.NET.Helpers.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Modals;

public class MultiButtonModal : Modal
{
    [Parameter]
    public MultiButtonModalParameters Parameters { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddContent(1, Parameters.Message);
        builder.CloseElement();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "id", "multi-button-modal-buttons");

        // Sequence numbers 4 to 8 repeat on every iteration, which Blazor accepts inside loops;
        // each click lambda captures its own button because foreach declares a fresh variable per
        // iteration.
        foreach (var button in Parameters.Buttons)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            // Styling is appended after the base class, so Styling "btn-main" yields class "btn
            // btn-main".
            builder.AddAttribute(6, "class", "btn " + button.Styling);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleButtonClickAsync(button)));
            builder.AddContent(8, button.Text);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        if (Parameters == null)
        {
            throw new ArgumentNullException(nameof(Parameters));
        }

        if (string.IsNullOrWhiteSpace(Parameters.Message))
        {
            throw new ArgumentException($"{nameof(Parameters.Message)} cannot be null, empty or white space.", nameof(Parameters));
        }

        if (Parameters.Buttons.IsNullOrEmpty())
        {
            throw new ArgumentException($"{nameof(Parameters.Buttons)} collection cannot be null or empty.", nameof(Parameters.Buttons));
        }
    }

    private async Task HandleButtonClickAsync(MultiButtonModalButton button)
    {
        // The clicked button object itself is the result data, so the caller can tell which choice
        // was made.
        var result = Blazored.Modal.Services.ModalResult.Ok(button);
        await ModalInstance.CloseAsync(result);
    }
}
