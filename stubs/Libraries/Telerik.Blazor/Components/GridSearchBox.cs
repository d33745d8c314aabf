// Stand-in for Telerik.Blazor's GridSearchBox: a text box in the grid's toolbar that filters its rows.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Keeps the grid's rows whose text fields contain what is typed, ignoring case.
/// </summary>
public class GridSearchBox : ComponentBase
{
    [CascadingParameter]
    private IGridContext? Grid { get; set; }

    /// <summary>
    /// CSS width of the box, such as "30%".
    /// </summary>
    [Parameter]
    public string? Width { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "search");
        builder.AddAttribute(2, "class", "k-searchbox");
        builder.AddAttribute(3, "placeholder", "Search...");
        builder.AddAttribute(4, "style", $"width: {Width};");
        builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => Grid?.Search(args.Value?.ToString())));
        builder.CloseElement();
    }
}
