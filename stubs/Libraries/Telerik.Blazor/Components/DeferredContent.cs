// Part of the Telerik.Blazor stand-in: renders after the child components declared before it.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Renders its content in its own pass, which comes after the components before it in the same
/// parent have received their parameters: the grid draws with it once its columns have registered.
/// </summary>
internal sealed class DeferredContent : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent);
    }
}
