// Stand-in for Telerik.Blazor's grid columns: declared inside TelerikGrid's GridColumns, drawn by the grid.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components;

/// <summary>
/// A column showing one property of the row item; it can be sorted and filtered by that property.
/// </summary>
public class GridColumn : ComponentBase, IDisposable
{
    [CascadingParameter]
    private IGridContext? Grid { get; set; }

    /// <summary>
    /// Name of the row item's property shown, sorted and filtered.
    /// </summary>
    [Parameter]
    public string? Field { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? HeaderClass { get; set; }

    [Parameter]
    public bool Sortable { get; set; } = true;

    [Parameter]
    public bool Filterable { get; set; } = true;

    /// <summary>
    /// Draws a cell from the row item; without it the cell shows the field's text.
    /// </summary>
    [Parameter]
    public RenderFragment<object>? Template { get; set; }

    protected override void OnInitialized() => Grid?.AddColumn(this);

    public void Dispose() => Grid?.RemoveColumn(this);
}

/// <summary>
/// A column of checkboxes that select rows, only declared: its one user adds it for a selection mode
/// that is never set, and the grid draws no selection.
/// </summary>
public class GridCheckboxColumn : ComponentBase
{
    [Parameter]
    public bool SelectAll { get; set; }
}

/// <summary>
/// A column of GridCommandButtons, drawn by ChildContent for each row item.
/// </summary>
public class GridCommandColumn : ComponentBase, IDisposable
{
    [CascadingParameter]
    private IGridContext? Grid { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? HeaderClass { get; set; }

    [Parameter]
    public RenderFragment<object>? ChildContent { get; set; }

    protected override void OnInitialized() => Grid?.AddColumn(this);

    public void Dispose() => Grid?.RemoveColumn(this);
}
