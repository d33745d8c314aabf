/*
 * Wraps a Telerik grid of `T` rows and builds its columns by reflection from `DataHeadings`, which
 * maps a public property name to a column title. `OnParametersSet` runs before each render. When
 * no headings are given it fills them from every public instance property of `T`; otherwise it
 * validates the keys. That is why `BuildRenderTree` can read each column's property without a null
 * check. Every cell is rendered as text by `GetColumnValue`. Selection changes reach the parent
 * only in a selectable mode. Per-row action buttons go in an extra command column.
 */
using ABLEWeb.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MShortt.NET.Helpers.Extensions;
using System.Reflection;
using Telerik.Blazor.Components;

namespace ABLEWeb.Shared.Components;

public class GridTemplate<T> : ComponentBase
{
    [Parameter]
    public ICollection<T> Data { get; set; }

    [Parameter]
    public IDictionary<string, string> DataHeadings { get; set; }

    [Parameter]
    public Telerik.Blazor.GridSelectionMode SelectionMode { get; set; }

    [Parameter]
    public EventCallback<IEnumerable<T>> SelectedItemsChanged { get; set; }

    [Parameter]
    public bool HideActions { get; set; }

    [Parameter]
    public IEnumerable<GridTemplateActionButton<T>> Actions { get; set; }

    [Parameter]
    public string ActionsHeading { get; set; }

    [Parameter]
    public bool SearchEnabled { get; set; }

    /// <summary>
    /// True only for `Single` or `Multiple`; it controls both the checkbox column and whether
    /// selection changes are forwarded.
    /// </summary>
    private bool ItemsSelectable => SelectionMode is Telerik.Blazor.GridSelectionMode.Multiple or Telerik.Blazor.GridSelectionMode.Single;
    /// <summary>
    /// Static and non-public properties are never default columns and are rejected as heading keys.
    /// </summary>
    private BindingFlags PropertyLookupBindingFlags => BindingFlags.Instance | BindingFlags.Public;

    /// <summary>
    /// Defaults only; a parent that passes one of these parameters overwrites the value before the
    /// first render.
    /// </summary>
    public GridTemplate()
    {
        SelectionMode = Telerik.Blazor.GridSelectionMode.None;
        HideActions = false;
        SearchEnabled = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants per source position, which the renderer's diff uses
        // to match frames between renders; a new frame needs its own unused constant.
        builder.OpenComponent<TelerikGrid<T>>(0);
        builder.AddAttribute(1, "Data", Data);
        builder.AddAttribute(2, "Width", "100%");
        builder.AddAttribute(3, "Sortable", true);
        builder.AddAttribute(4, "Pageable", true);
        builder.AddAttribute(5, "PageSize", 10);
        builder.AddAttribute(6, "FilterMode", Telerik.Blazor.GridFilterMode.FilterMenu);
        builder.AddAttribute(7, "SelectionMode", SelectionMode);
        // The grid's change always routes through `HandleSelectedItemsChangedAsync`, which decides
        // whether the parent is told.
        builder.AddAttribute(8, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<T>>(this, HandleSelectedItemsChangedAsync));
        // A null toolbar means no search box is rendered when search is disabled.
        builder.AddAttribute(9, "GridToolBar", SearchEnabled ? GetGridToolBar() : null);
        builder.AddAttribute(10, "NoDataTemplate", (RenderFragment)(noDataBuilder =>
        {
            noDataBuilder.AddMarkupContent(11, "<p>No results could be found</p>");
        }));
        builder.AddAttribute(12, "GridColumns", (RenderFragment)(columnsBuilder =>
        {
            // The checkbox column appears only in a selectable mode, and its header select-all box
            // only in `Multiple`.
            if (ItemsSelectable)
            {
                columnsBuilder.OpenComponent<GridCheckboxColumn>(13);
                columnsBuilder.AddAttribute(14, "SelectAll", SelectionMode == Telerik.Blazor.GridSelectionMode.Multiple);
                columnsBuilder.CloseComponent();
            }

            // One column per heading entry, in the order the dictionary enumerates them.
            foreach (KeyValuePair<string, string> heading in DataHeadings)
            {
                // Not null here, because `OnParametersSet` either validated every key or built the
                // keys from `T`'s own properties.
                PropertyInfo property = GetProperty(heading.Key);

                columnsBuilder.OpenComponent<GridColumn>(15);
                columnsBuilder.AddAttribute(16, "Field", heading.Key);
                // A blank title falls back to the key. For example, `{"CreatedOn": ""}` gives the
                // title `CreatedOn`, which is how default headings get their titles.
                columnsBuilder.AddAttribute(17, "Title", string.IsNullOrWhiteSpace(heading.Value) ? heading.Key : heading.Value);
                columnsBuilder.AddAttribute(18, "HeaderClass", "k-column-title");
                // Collection-typed properties, such as a `List<string>`, get neither sorting nor
                // filtering; string properties keep both.
                columnsBuilder.AddAttribute(19, "Sortable", TypeIsSortable(property.PropertyType));
                columnsBuilder.AddAttribute(20, "Filterable", TypeIsFilterable(property.PropertyType));
                // The cell shows `GetColumnValue`'s text for the row (`context`), read by
                // reflection on each render, not the grid's own formatting of the field.
                columnsBuilder.AddAttribute(21, "Template", (RenderFragment<object>)(context => cellBuilder =>
                {
                    object value = property.GetValue(context);
                    cellBuilder.AddContent(22, GetColumnValue(value));
                }));
                columnsBuilder.CloseComponent();
            }

            // The command column is added only when actions are not hidden and at least one action
            // exists.
            if (!HideActions && Actions.IsNotNullAndHasAny())
            {
                columnsBuilder.OpenComponent<GridCommandColumn>(23);
                columnsBuilder.AddAttribute(24, "Title", ActionsHeading ?? "Actions");
                columnsBuilder.AddAttribute(25, "HeaderClass", "k-column-title");
                columnsBuilder.AddAttribute(26, "ChildContent", (RenderFragment<object>)(context => commandBuilder =>
                {
                    foreach (GridTemplateActionButton<T> action in Actions)
                    {
                        // A null `DisplayCondition` shows the button on every row; otherwise the
                        // predicate decides per row.
                        if (action.DisplayCondition is not null && !action.DisplayCondition((T)context))
                        {
                            continue;
                        }

                        commandBuilder.OpenComponent<GridCommandButton>(27);
                        commandBuilder.AddAttribute(28, "Icon", action.Icon);
                        commandBuilder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, async args =>
                        {
                            // `args.Item` is the row whose button was clicked, passed to the
                            // action as `T`.
                            await action.OnClick.InvokeAsync((T)args.Item);
                        }));
                        commandBuilder.AddAttribute(30, "Class", action.StyleClasses);
                        commandBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.OpenElement(32, "span");
                            buttonBuilder.AddAttribute(33, "class", "grid-action-btn-text");
                            buttonBuilder.AddContent(34, action.Text);
                            buttonBuilder.CloseElement();
                        }));
                        commandBuilder.CloseComponent();
                    }
                }));
                columnsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor keeps the last value of a parameter the parent did not pass. After defaults are set
    /// once, later calls see a non-empty dictionary and validate it, and it passes because its keys
    /// came from `T`.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (DataHeadings.IsNullOrEmpty())
        {
            SetDefaultHeadings();
            return;
        }

        ValidateHeadings();
    }

    /// <summary>
    /// Throws `ArgumentException` for a blank key or for a key that names no public instance
    /// property of `T`. The lookup is case-sensitive, so "name" does not match `Name`.
    /// </summary>
    private void ValidateHeadings()
    {
        foreach (KeyValuePair<string, string> heading in DataHeadings)
        {
            if (string.IsNullOrWhiteSpace(heading.Key))
            {
                throw new ArgumentException("A null, empty or white space key was provided.", nameof(DataHeadings));
            }

            if (GetProperty(heading.Key) is null)
            {
                throw new ArgumentException($@"""{heading.Key}"" does not exist as a public instance property in {typeof(T).Name}.", nameof(DataHeadings));
            }
        }
    }

    /// <summary>
    /// Nothing is raised when no parent handler is bound, or when the mode is not `Single` or
    /// `Multiple`.
    /// </summary>
    private async Task HandleSelectedItemsChangedAsync(IEnumerable<T> items)
    {
        if (ItemsSelectable && SelectedItemsChanged.HasDelegate)
        {
            await SelectedItemsChanged.InvokeAsync(items);
        }
    }

    /// <summary>
    /// Every public instance property gets an empty title, so its column header becomes the
    /// property name.
    /// </summary>
    private void SetDefaultHeadings()
    {
        Dictionary<string, string> defaultHeadings = new();
        IEnumerable<PropertyInfo> properties = typeof(T).GetProperties(PropertyLookupBindingFlags);

        foreach (PropertyInfo property in properties)
        {
            defaultHeadings.Add(property.Name, string.Empty);
        }

        DataHeadings = defaultHeadings;
    }

    private RenderFragment GetGridToolBar()
    {
        return (builder) =>
        {
            builder.OpenComponent(0, typeof(GridSearchBox));
            builder.AddAttribute(1, nameof(GridSearchBox.Width), "30%");
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Returns null when `T` has no public instance property with exactly this name.
    /// </summary>
    private PropertyInfo GetProperty(string name)
    {
        return typeof(T).GetProperty(name, PropertyLookupBindingFlags);
    }

    /// <summary>
    /// Turns a cell value into display text. Null or blank strings give "". `DateTimeOffset` is
    /// converted to its UTC `DateTime` before the same friendly formatting as `DateTime`, and
    /// `bool` uses its friendly string. Collections (strings excluded) are formatted element by
    /// element, dropping empty results, then joined. For example, `["a", null, " ", 3]` gives "a,
    /// 3". Anything else uses `ToString()`.
    /// </summary>
    private string GetColumnValue(object rawValue)
    {
        // `GetType()` on a boxed nullable returns the underlying type, so a `DateTime?` value
        // arrives here as `DateTime`.
        Type type = rawValue?.GetType();

        if (rawValue is null || (TypeIsString(type) && string.IsNullOrWhiteSpace(rawValue as string)))
        {
            return string.Empty;
        }

        if (TypeIsDateTimeOffset(type))
        {
            return ((DateTimeOffset)rawValue).UtcDateTime.ToLocalizedUserFriendlyString(true);
        }

        if (TypeIsDateTime(type))
        {
            return ((DateTime)rawValue).ToLocalizedUserFriendlyString(true);
        }

        if (TypeIsBoolean(type))
        {
            return ((bool)rawValue).ToUserFriendlyString();
        }

        if (TypeIsEnumerable(type))
        {
            List<string> values = new();

            // Recursion flattens nested collections. For example, `[["a","b"],["c"]]` gives "a, b,
            // c".
            foreach (object subValue in (System.Collections.IEnumerable)rawValue)
            {
                string value = GetColumnValue(subValue);

                // Skipping empty results avoids stray separators such as "a, , b".
                if (value != string.Empty)
                {
                    values.Add(value);
                }
            }

            return string.Join(", ", values);
        }

        return rawValue.ToString();
    }

    private bool TypeIsSortable(Type type) => !TypeIsEnumerable(type);
    private bool TypeIsFilterable(Type type) => !TypeIsEnumerable(type);
    private bool TypeIsString(Type type) => type == typeof(string);
    private bool TypeIsDateTimeOffset(Type type) => type == typeof(DateTimeOffset) || type == typeof(DateTimeOffset?);
    private bool TypeIsDateTime(Type type) => type == typeof(DateTime) || type == typeof(DateTime?);
    private bool TypeIsBoolean(Type type) => type == typeof(bool) || type == typeof(bool?);
    /// <summary>
    /// `string` is excluded because it implements `IEnumerable`; otherwise text would be split and
    /// joined as characters.
    /// </summary>
    private bool TypeIsEnumerable(Type type) => type != typeof(string) && type.IsAssignableTo(typeof(System.Collections.IEnumerable));
}
