namespace ABLEWeb.Modals;

/// <summary>
/// What MultiButtonModal shows: a message and the buttons to choose from.
/// </summary>
public class MultiButtonModalParameters
{
    public string Message { get; set; }

    public IEnumerable<MultiButtonModalButton> Buttons { get; set; }
}

/// <summary>
/// One choice of a MultiButtonModal; the modal's result data is this very instance.
/// </summary>
public class MultiButtonModalButton
{
    public string Text { get; set; }

    /// <summary>
    /// CSS classes added after "btn".
    /// </summary>
    public string Styling { get; set; }
}
