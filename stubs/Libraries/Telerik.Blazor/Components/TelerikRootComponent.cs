// Stand-in for Telerik.Blazor's TelerikRootComponent: the wrapper Telerik components sit in; here it only renders its content.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Renders its child content.
/// </summary>
public class TelerikRootComponent : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent);
    }
}
