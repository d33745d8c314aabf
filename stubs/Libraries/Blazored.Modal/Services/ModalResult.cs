// Stand-in for Blazored.Modal's ModalResult: what a modal hands back when it closes.
namespace Blazored.Modal.Services;

/// <summary>
/// The outcome of a modal: confirmed with the data the modal chose, or cancelled with none.
/// </summary>
public class ModalResult
{
    public object? Data { get; }

    public bool Cancelled { get; }

    public bool Confirmed => !Cancelled;

    private ModalResult(object? data, bool cancelled)
    {
        Data = data;
        Cancelled = cancelled;
    }

    /// <summary>
    /// A confirmed result carrying data.
    /// </summary>
    public static ModalResult Ok(object data) => new(data, false);

    /// <summary>
    /// The result of a modal closed without a choice (close button, background click or CancelAsync).
    /// </summary>
    internal static ModalResult Cancel() => new(null, true);
}
