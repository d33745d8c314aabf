// Stand-in for Blazored.Modal's BlazoredModalInstance: cascaded to the shown component so it can close its modal.
using Blazored.Modal.Services;

namespace Blazored.Modal;

/// <summary>
/// The open modal, as seen by the component it shows.
/// </summary>
public sealed class BlazoredModalInstance
{
    private readonly Func<BlazoredModalInstance, ModalResult, Task> Close;

    internal BlazoredModalInstance(ModalReference reference, Func<BlazoredModalInstance, ModalResult, Task> close)
    {
        Reference = reference;
        Close = close;
    }

    internal ModalReference Reference { get; }

    /// <summary>
    /// Closes the modal and hands result to whoever awaits it.
    /// </summary>
    public Task CloseAsync(ModalResult result) => Close(this, result);

    /// <summary>
    /// Closes the modal with a cancelled result.
    /// </summary>
    public Task CancelAsync() => Close(this, ModalResult.Cancel());
}
