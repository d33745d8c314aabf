namespace ABLEWeb.Modals;

/// <summary>
/// What MessageModal shows: the content and the text of its one button.
/// </summary>
public class MessageModalParameters
{
    public string Content { get; set; }

    /// <summary>
    /// Renders Content as markup instead of plain text.
    /// </summary>
    public bool RenderHtml { get; set; }

    /// <summary>
    /// Null shows "OK".
    /// </summary>
    public string? CloseButtonText { get; set; }
}
