/*
 * Renders a MessageModalParameters object as one block of content and a single button that closes
 * the modal with an Ok result carrying the Parameters object back to the caller.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Modals;

/// <summary>
/// Shows a message with one button, which closes the modal with an Ok result.
/// </summary>
public class MessageModal : Modal
{
    [Parameter]
    public MessageModalParameters Parameters { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3");
        // AddMarkupContent inserts Content as live HTML, while AddContent encodes it, so tags in
        // Content show as text unless RenderHtml is set.
        if (Parameters.RenderHtml)
        {
            builder.AddMarkupContent(2, Parameters.Content);
        }
        else
        {
            builder.AddContent(3, Parameters.Content);
        }
        builder.CloseElement();

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "btn btn-main w-100");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ModalInstance.CloseAsync(Blazored.Modal.Services.ModalResult.Ok(Parameters))));
        // Only null falls back to "OK"; an empty string is kept and gives a button with no text.
        builder.AddContent(8, Parameters.CloseButtonText ?? "OK");
        builder.CloseElement();
    }
}
