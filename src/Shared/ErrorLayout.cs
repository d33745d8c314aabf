using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Shared;
/// <summary>
/// Bare layout for error views such as the 404 page: the body centred, with no menu.
/// </summary>
public class ErrorLayout : LayoutComponentBase
{
    #region Render
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container text-center mt-5");
        builder.AddContent(2, Body);
        builder.CloseElement();
    }
    #endregion
}
