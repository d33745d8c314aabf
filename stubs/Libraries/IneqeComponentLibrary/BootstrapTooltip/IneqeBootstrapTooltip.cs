// Stand-in for IneqeComponentLibrary's IneqeBootstrapTooltip: wraps content with a tooltip, here the browser's own (the title attribute).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IneqeComponentLibrary.BootstrapTooltip;

/// <summary>
/// Wraps ChildContent in a span that shows Text when hovered.
/// </summary>
public class IneqeBootstrapTooltip : ComponentBase
{
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// CSS classes of the wrapping span.
    /// </summary>
    [Parameter]
    public string? WrapperClasses { get; set; }

    [Parameter]
    public TooltipPlacement Placement { get; set; }

    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", WrapperClasses);
        builder.AddAttribute(3, "title", Text);
        builder.AddAttribute(4, "data-placement", Placement.ToString().ToLowerInvariant());
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}
