/*
 * Renders an error as an HTML fragment. When parameters are set it builds a heading or a paragraph
 * with the validation-message class, and each render outputs that prebuilt markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Shared;
public class ErrorMessage : ComponentBase
{
    #region Properties
    [Parameter]
    public string Message { get; set; }
    [Parameter]
    public bool Large { get; set; }
    #endregion
    #region Private fields
    private MarkupString Markup { get; set; }
    #endregion
    #region Render
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Markup);
    }
    #endregion
    #region Parameters Set
    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Message))
        {
            // A null, empty or whitespace-only message is replaced here, so the element is never
            // empty.
            Message = "An error occurred.";
        }
        string heading = Large == true ? "h5" : "p";
        Markup = new($"<{heading} class='validation-message'>{Message}</{heading}>");
    }
    #endregion
}
