/*
 * Renders one contact card: an optional icon from images/directory-icons, the Data value as
 * centred white text, and an optional tooltip on the inner row. A click handler is always attached
 * to the outer card, but it forwards to OnClick only when a delegate was supplied. The same check
 * decides the "interactive" class. OnParametersSet rejects null Data, and blank Data when it is a
 * string.
 */
using MShortt.NET.Helpers.Exceptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.Directories;

public class DirectoryItemModalContactDetails: ComponentBase
{
    [Parameter]
    [EditorRequired]
    public object Data { get; set; }

    [Parameter]
    public string Icon { get; set; }

    [Parameter]
    public string Tooltip { get; set; }

    [Parameter]
    public string AltText { get; set; }

    [Parameter]
    public EventCallback<object> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With a handler the class list ends "bg-main interactive". Without one it ends "bg-main "
        // with a trailing space.
        builder.AddAttribute(1, "class", "card directory-modal-contact-info justify-content-center bg-main " + (OnClick.HasDelegate ? "interactive" : string.Empty));
        builder.AddAttribute<MouseEventArgs>(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickAsync));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        // When Tooltip is null, Blazor leaves the title attribute out altogether.
        builder.AddAttribute(9, "title", Tooltip);

        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-md-1");
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "class", "ms-3");
            // Icon is a bare file name such as "phone.png", which becomes
            // "images/directory-icons/phone.png".
            builder.AddAttribute(14, "src", "images/directory-icons/" + Icon);
            builder.AddAttribute(15, "alt", AltText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "col text-center");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "text-white");
        // Data is an object, so non-string values are displayed via ToString. OnParametersSet
        // checks only strings for whitespace; other types are checked for null only.
        builder.AddContent(20, Data.ToString());
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        if (Data is null || (Data is string && string.IsNullOrWhiteSpace(Data as string)))
            throw new NullEmptyException(nameof(Data));
    }

    /// <summary>
    /// Calling InvokeAsync without an argument passes the default object value to the parent's
    /// callback.
    /// </summary>
    private async Task HandleClickAsync()
    {
        if (OnClick.HasDelegate) await OnClick.InvokeAsync();
    }
}
