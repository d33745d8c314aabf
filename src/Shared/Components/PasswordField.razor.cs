/*
 * Password input with a clickable or keyboard-operable revealer that switches the input between
 * password and text type. Edits leave through `ValueChanged` on the browser's change event, so the
 * parent sees the value when the field commits, not on each keystroke. Unmatched attributes given
 * to the component are passed on to the input.
 */
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;

namespace ABLEWeb.Shared.Components;

public class PasswordField : ComponentBase
{
    private enum InputType
    {
        Password,
        Text
    }

    /// <summary>
    /// Added after the built-in attributes, and Blazor keeps the last duplicate, so a passed
    /// `placeholder` or `class` replaces the default.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> AdditionalAttributes { get; set; }

    [Parameter]
    public string Value { get; set; }

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    /// <summary>
    /// Not a parameter, so the shown or hidden state survives parent re-renders. It starts as
    /// `Password` in `OnInitialized`.
    /// </summary>
    private InputType CurrentInputType { get; set; }

    [Inject]
    private IJSHelperService JsHelperService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "password-field");

        builder.OpenElement(2, "input");
        // The enum renders as its name, "Password" or "Text"; HTML matches input type values
        // case-insensitively.
        builder.AddAttribute(3, "type", CurrentInputType);
        builder.AddAttribute(4, "class", "textboxCSS");
        builder.AddAttribute(5, "placeholder", "Enter your password");
        builder.AddAttribute(6, "value", Value);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleValueChangeAsync));
        builder.AddMultipleAttributes(8, AdditionalAttributes);
        builder.CloseElement();

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "title", "Show/hide password");
        // `tabindex` 0 puts the span in the tab order, and Enter on it toggles the same way as a
        // click.
        builder.AddAttribute(11, "tabindex", "0");
        builder.AddAttribute(12, "class", "password-revealer interactive");
        builder.AddAttribute(13, "style", GetRevealerStyling());
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordReveal));
        builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleRevealerKeyPress));
        builder.AddMarkupContent(16, "<img class=\"password-icon\" src=\"/images/password-reveal/reveal_password_icon.png\" alt=\"password reveal icon\">");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        CurrentInputType = InputType.Password;
    }

    private void HandleRevealerKeyPress(KeyboardEventArgs eventArgs)
    {
        if (eventArgs.Key == "Enter")
        {
            TogglePasswordReveal();
        }
    }

    private async Task HandleValueChangeAsync(ChangeEventArgs eventArgs)
    {
        // The local value is updated first so the next render keeps the typed text even when no
        // parent binds `ValueChanged`.
        Value = eventArgs.Value.ToString();

        if (ValueChanged.HasDelegate)
        {
            await ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>
    /// Returns "filter: inherit" while the text is shown and "filter: brightness(1)" while it is
    /// hidden.
    /// </summary>
    private string GetRevealerStyling()
    {
        if (CurrentInputType == InputType.Text)
        {
            return "filter: inherit";
        }

        return "filter: brightness(1)";
    }

    /// <summary>
    /// Flips between the two types; the re-render after the event handler applies the new type and
    /// revealer style.
    /// </summary>
    private void TogglePasswordReveal()
    {
        CurrentInputType = CurrentInputType == InputType.Text ? InputType.Password : InputType.Text;
    }
}
