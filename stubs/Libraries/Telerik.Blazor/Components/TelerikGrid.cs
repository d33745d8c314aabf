// Stand-in for Telerik.Blazor's TelerikGrid: a plain HTML table that shows, sorts, filters, searches and pages its data.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>
/// What the grid's columns and search box reach through the cascade.
/// </summary>
internal interface IGridContext
{
    void AddColumn(IComponent column);
    void RemoveColumn(IComponent column);
    void Search(string? text);
}

/// <summary>
/// Name of the cascaded row item that command buttons receive.
/// </summary>
internal static class TelerikGridRow
{
    public const string ItemName = "TelerikGridRowItem";
}

/// <summary>
/// A table of Data with the columns declared in GridColumns. A sortable column's title sorts
/// ascending, then descending, then not at all; a filterable column has a filter box under its
/// title; the toolbar's search box and the filters keep the rows whose text contains theirs,
/// ignoring case; the pager shows PageSize rows at a time.
/// </summary>
public class TelerikGrid<TItem> : ComponentBase, IGridContext
{
    private readonly List<IComponent> Columns = new();
    private readonly Dictionary<GridColumn, string> Filters = new();
    private string? SearchText;
    private GridColumn? SortColumn;
    private bool SortDescending;
    private int Page = 1;

    #region Parameters
    [Parameter]
    public IEnumerable<TItem>? Data { get; set; }

    [Parameter]
    public string? Width { get; set; }

    [Parameter]
    public bool Sortable { get; set; }

    [Parameter]
    public bool Pageable { get; set; }

    [Parameter]
    public int PageSize { get; set; } = 10;

    /// <summary>
    /// This stub never reads FilterMode. A column's filter box shows whenever that column is
    /// Filterable, whereas Telerik shows filters only when the grid's FilterMode enables them, such
    /// as GridFilterMode.FilterRow.
    /// </summary>
    [Parameter]
    public GridFilterMode FilterMode { get; set; }

    /// <summary>
    /// Taken with SelectedItemsChanged but not used: the only grid user never sets a selection mode, so no row is selected.
    /// </summary>
    [Parameter]
    public GridSelectionMode SelectionMode { get; set; }

    [Parameter]
    public EventCallback<IEnumerable<TItem>> SelectedItemsChanged { get; set; }

    [Parameter]
    public RenderFragment? GridToolBar { get; set; }

    /// <summary>
    /// Shown instead of rows when none are left.
    /// </summary>
    [Parameter]
    public RenderFragment? NoDataTemplate { get; set; }

    [Parameter]
    public RenderFragment? GridColumns { get; set; }
    #endregion

    #region IGridContext
    void IGridContext.AddColumn(IComponent column) => Columns.Add(column);

    void IGridContext.RemoveColumn(IComponent column)
    {
        Columns.Remove(column);
        if (column is GridColumn dataColumn)
        {
            Filters.Remove(dataColumn);
            SortColumn = SortColumn == dataColumn ? null : SortColumn;
        }
    }

    void IGridContext.Search(string? text)
    {
        SearchText = text;
        Page = 1;
        StateHasChanged();
    }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "k-grid");
        builder.AddAttribute(2, "style", $"width: {Width};");
        builder.OpenComponent<CascadingValue<IGridContext>>(3);
        builder.AddAttribute(4, "Value", this);
        builder.AddAttribute(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            if (GridToolBar is not null)
            {
                contentBuilder.OpenElement(7, "div");
                contentBuilder.AddAttribute(8, "class", "k-grid-toolbar");
                contentBuilder.AddContent(9, GridToolBar);
                contentBuilder.CloseElement();
            }
            // The columns only register themselves; the table is drawn after them.
            contentBuilder.AddContent(10, GridColumns);
            contentBuilder.OpenComponent<DeferredContent>(11);
            contentBuilder.AddAttribute(12, "ChildContent", (RenderFragment)BuildTable);
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    #region Table
    private void BuildTable(RenderTreeBuilder builder)
    {
        List<TItem> rows = GetRows();
        int pageCount = Math.Max(1, (int)Math.Ceiling(rows.Count / (double)PageSize));
        Page = Math.Min(Page, pageCount);
        List<TItem> pageRows = Pageable ? rows.Skip((Page - 1) * PageSize).Take(PageSize).ToList() : rows;

        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "k-grid-table");

        builder.OpenElement(2, "thead");
        builder.OpenElement(3, "tr");
        foreach (IComponent column in Columns)
        {
            builder.OpenElement(4, "th");
            builder.AddAttribute(5, "class", column switch
            {
                GridColumn dataColumn => dataColumn.HeaderClass,
                GridCommandColumn commandColumn => commandColumn.HeaderClass,
                _ => null
            });
            builder.OpenRegion(6);
            BuildHeader(builder, column);
            builder.CloseRegion();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(5, "tbody");
        foreach (TItem item in pageRows)
        {
            builder.OpenElement(6, "tr");
            foreach (IComponent column in Columns)
            {
                builder.OpenElement(8, "td");
                builder.OpenRegion(9);
                BuildCell(builder, column, item);
                builder.CloseRegion();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (pageRows.Count == 0)
        {
            builder.OpenElement(10, "tr");
            builder.OpenElement(11, "td");
            builder.AddAttribute(12, "colspan", Columns.Count);
            // With no NoDataTemplate this cell is left empty, whereas Telerik shows its own
            // no-records message.
            builder.AddContent(13, NoDataTemplate);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        // This pager has only Previous and Next buttons and a page count, whereas Telerik's pager
        // also lists numbered page buttons.
        if (Pageable)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "k-pager");
            BuildPagerButton(builder, 16, "Previous", Page > 1, Page - 1);
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "k-pager-info");
            builder.AddContent(19, $"Page {Page} of {pageCount}");
            builder.CloseElement();
            BuildPagerButton(builder, 20, "Next", Page < pageCount, Page + 1);
            builder.CloseElement();
        }
    }

    private void BuildHeader(RenderTreeBuilder builder, IComponent column)
    {
        switch (column)
        {
            case GridColumn dataColumn:
                if (Sortable && dataColumn.Sortable)
                {
                    builder.OpenElement(6, "button");
                    builder.AddAttribute(7, "type", "button");
                    builder.AddAttribute(8, "class", "k-grid-sort");
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSort(dataColumn)));
                    builder.AddContent(10, dataColumn.Title);
                    builder.AddContent(11, SortColumn != dataColumn ? null : SortDescending ? " ▼" : " ▲");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(12, dataColumn.Title);
                }
                if (dataColumn.Filterable)
                {
                    builder.OpenElement(13, "input");
                    builder.AddAttribute(14, "type", "text");
                    builder.AddAttribute(15, "class", "k-grid-filter");
                    builder.AddAttribute(16, "placeholder", "Filter");
                    builder.AddAttribute(17, "aria-label", $"Filter {dataColumn.Title}");
                    builder.AddAttribute(18, "value", Filters.GetValueOrDefault(dataColumn));
                    builder.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ChangeFilter(dataColumn, args.Value?.ToString())));
                    builder.CloseElement();
                }
                break;
            case GridCommandColumn commandColumn:
                builder.AddContent(20, commandColumn.Title);
                break;
        }
    }

    private void BuildCell(RenderTreeBuilder builder, IComponent column, TItem item)
    {
        switch (column)
        {
            case GridColumn dataColumn when dataColumn.Template is not null:
                builder.AddContent(5, dataColumn.Template, item!);
                break;
            case GridColumn dataColumn:
                builder.AddContent(6, GetValue(item, dataColumn)?.ToString());
                break;
            case GridCommandColumn commandColumn:
                builder.OpenComponent<CascadingValue<object>>(7);
                builder.AddAttribute(8, "Name", TelerikGridRow.ItemName);
                builder.AddAttribute(9, "Value", item);
                builder.AddAttribute(10, "ChildContent", commandColumn.ChildContent?.Invoke(item!));
                builder.CloseComponent();
                break;
        }
    }

    private void BuildPagerButton(RenderTreeBuilder builder, int sequence, string text, bool enabled, int page)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "k-pager-nav");
        builder.AddAttribute(3, "disabled", !enabled);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Page = page));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Data after the search, the filters and the sort.
    /// </summary>
    private List<TItem> GetRows()
    {
        IEnumerable<TItem> rows = Data ?? Enumerable.Empty<TItem>();
        List<GridColumn> dataColumns = Columns.OfType<GridColumn>().ToList();

        if (!string.IsNullOrEmpty(SearchText))
        {
            rows = rows.Where(item => dataColumns.Any(column => GetValue(item, column) is string text && ContainsText(text, SearchText)));
        }

        foreach ((GridColumn column, string filter) in Filters.Where(x => !string.IsNullOrEmpty(x.Value)))
        {
            // Every column is filtered by whether the text of its value contains the filter,
            // whatever the column's type, whereas Telerik's filter row gives number and date
            // columns typed editors.
            rows = rows.Where(item => ContainsText(GetValue(item, column)?.ToString(), filter));
        }

        if (SortColumn is not null)
        {
            rows = SortDescending
                ? rows.OrderByDescending(item => GetValue(item, SortColumn), Comparer<object?>.Default)
                : rows.OrderBy(item => GetValue(item, SortColumn), Comparer<object?>.Default);
        }

        return rows.ToList();
    }

    private static object? GetValue(TItem item, GridColumn column)
    {
        // A dotted Field naming a nested property finds no property here and gives null, so the
        // cell is blank and the column never matches a search or filter, whereas Telerik reads
        // nested fields.
        return column.Field is null ? null : typeof(TItem).GetProperty(column.Field)?.GetValue(item);
    }

    private static bool ContainsText(string? value, string text) => value?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false;

    private void ChangeSort(GridColumn column)
    {
        if (SortColumn != column)
        {
            SortColumn = column;
            SortDescending = false;
        }
        else if (!SortDescending)
        {
            SortDescending = true;
        }
        else
        {
            SortColumn = null;
        }
    }

    private void ChangeFilter(GridColumn column, string? text)
    {
        Filters[column] = text ?? string.Empty;
        Page = 1;
    }
    #endregion
}
