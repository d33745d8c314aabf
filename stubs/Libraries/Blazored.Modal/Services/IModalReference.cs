// Stand-in for Blazored.Modal's IModalReference: a shown modal, whose Result completes when it closes.
using Microsoft.AspNetCore.Components;

namespace Blazored.Modal.Services;

/// <summary>
/// A modal that has been shown.
/// </summary>
public interface IModalReference
{
    /// <summary>
    /// Completes with the modal's result once the modal closes.
    /// </summary>
    Task<ModalResult> Result { get; }
}

/// <summary>
/// What the modal host needs to draw a shown modal, and the source of its result.
/// </summary>
internal sealed class ModalReference : IModalReference
{
    private readonly TaskCompletionSource<ModalResult> ResultSource = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ModalReference(string title, ModalOptions options, RenderFragment content)
    {
        Title = title;
        Options = options;
        Content = content;
    }

    public string Title { get; }

    public ModalOptions Options { get; }

    /// <summary>
    /// Renders the shown component with its parameters.
    /// </summary>
    public RenderFragment Content { get; }

    public Task<ModalResult> Result => ResultSource.Task;

    public void Complete(ModalResult result) => ResultSource.TrySetResult(result);
}
