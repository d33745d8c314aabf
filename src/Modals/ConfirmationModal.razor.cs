/*
 * Renders a yes-or-no prompt from a ConfirmationModalParameters object: the message, a confirm
 * button styled as danger or main by the Dangerous flag, and a cancel button. Confirm closes the
 * modal through the ModalInstance of the Modal base with an Ok result that carries the same
 * Parameters object back to whoever awaits the modal; cancel ends it with a cancelled result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Modals;

/// <summary>
/// Asks a question: the confirm button closes the modal with an Ok result, the cancel button
/// cancels it.
/// </summary>
public class ConfirmationModal : Modal
{
    [Parameter]
    public ConfirmationModalParameters Parameters { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        // Parameters must be set before the first render; a null value throws here.
        builder.AddContent(1, Parameters.Message);
        builder.CloseElement();

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "btn w-100 mb-2 " + (Parameters.Dangerous ? "btn-danger" : "btn-main"));
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ModalInstance.CloseAsync(Blazored.Modal.Services.ModalResult.Ok(Parameters))));
        builder.AddContent(6, Parameters.ConfirmationButtonText);
        builder.CloseElement();

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "btn btn-secondary w-100");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ModalInstance.CancelAsync()));
        builder.AddContent(11, Parameters.CancellationButtonText);
        builder.CloseElement();
    }
}
