using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared.Components;

/// <summary>
/// A button in GridTemplate's actions column; OnClick receives the row's item.
/// </summary>
public class GridTemplateActionButton<T>
{
    public string Text { get; set; }

    /// <summary>
    /// Passed as is to the grid's command button.
    /// </summary>
    public object Icon { get; set; }

    public string? StyleClasses { get; set; }

    public EventCallback<T> OnClick { get; set; }

    /// <summary>
    /// Null shows the button on every row; otherwise only on rows for which it returns true.
    /// </summary>
    public Func<T, bool>? DisplayCondition { get; set; }

    /// <summary>
    /// A "View" button that hands the row's item to onClick.
    /// </summary>
    public static GridTemplateActionButton<T> CreateViewButton(EventCallback<T> onClick)
    {
        return new GridTemplateActionButton<T>
        {
            Text = "View",
            OnClick = onClick
        };
    }
}
