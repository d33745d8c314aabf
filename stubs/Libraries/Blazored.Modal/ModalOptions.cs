// Stand-in for Blazored.Modal's ModalOptions: how a shown modal may be closed, and its CSS class.
namespace Blazored.Modal;

/// <summary>
/// Settings of one shown modal.
/// </summary>
public class ModalOptions
{
    /// <summary>
    /// Hides the header's close button.
    /// </summary>
    public bool HideCloseButton { get; set; }

    /// <summary>
    /// Stops a click on the background from cancelling the modal.
    /// </summary>
    public bool DisableBackgroundCancel { get; set; }

    /// <summary>
    /// CSS class of the modal box; "blazored-modal" when null.
    /// </summary>
    public string? Class { get; set; }
}
