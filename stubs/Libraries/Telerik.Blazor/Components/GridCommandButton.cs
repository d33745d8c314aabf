// Stand-in for Telerik.Blazor's GridCommandButton: a button in a GridCommandColumn cell, told which row it is on.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>
/// The row item of a command button's click.
/// </summary>
public class GridCommandEventArgs : EventArgs
{
    internal GridCommandEventArgs(object item)
    {
        Item = item;
    }

    public object Item { get; }
}

/// <summary>
/// A button whose OnClick receives the item of the row it is drawn in.
/// </summary>
public class GridCommandButton : ComponentBase
{
    /// <summary>
    /// The row item, cascaded by the grid to each command cell.
    /// </summary>
    [CascadingParameter(Name = TelerikGridRow.ItemName)]
    private object? Item { get; set; }

    /// <summary>
    /// Shown before the content, as text, when set.
    /// </summary>
    [Parameter]
    public object? Icon { get; set; }

    [Parameter]
    public EventCallback<GridCommandEventArgs> OnClick { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", $"k-button {Class}");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync(new GridCommandEventArgs(Item!))));
        if (Icon is not null)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "k-icon");
            builder.AddContent(6, Icon);
            builder.CloseElement();
        }
        builder.AddContent(7, ChildContent);
        builder.CloseElement();
    }
}
