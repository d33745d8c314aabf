/*
 * Renders one label and value pair as a paragraph, with the label in bold followed by a colon, a
 * space and then the value. Each parameter update is checked before rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages.Directories;

public class DirectoryItemModalField : ComponentBase
{
    [Parameter, EditorRequired] public string Label { get; set; } = null!;
    [Parameter, EditorRequired] public string Value { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "text-main");
        builder.OpenElement(2, "b");
        builder.AddContent(3, Label);
        builder.AddContent(4, ":");
        builder.CloseElement();
        builder.AddContent(5, " ");
        builder.AddContent(6, Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Runs after each parameter update and before the render that follows it. A null, empty or
    /// whitespace-only Label or Value therefore throws instead of rendering, and Label is checked
    /// first.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new NullEmptyWhiteSpaceException(nameof(Label));
        }
        if (string.IsNullOrWhiteSpace(Value))
        {
            throw new NullEmptyWhiteSpaceException(nameof(Value));
        }
    }
}
