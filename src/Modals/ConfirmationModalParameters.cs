namespace ABLEWeb.Modals;

/// <summary>
/// What ConfirmationModal shows: the question and the texts of its confirm and cancel buttons.
/// </summary>
public class ConfirmationModalParameters
{
    public string Message { get; set; }

    /// <summary>
    /// Styles the confirm button as a danger button, for actions that cannot be undone.
    /// </summary>
    public bool Dangerous { get; set; }

    public string ConfirmationButtonText { get; set; }

    public string CancellationButtonText { get; set; }
}
