// Stand-in for Telerik.Blazor's grid enums: how rows are selected and filtered in TelerikGrid.
namespace Telerik.Blazor;

/// <summary>
/// How many rows the grid's checkbox column lets the user select.
/// </summary>
public enum GridSelectionMode
{
    None,
    Single,
    Multiple
}

/// <summary>
/// How the grid filters its rows.
/// </summary>
public enum GridFilterMode
{
    /// <summary>
    /// A filter box under the title of each filterable column.
    /// </summary>
    FilterMenu
}
