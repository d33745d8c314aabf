// Stand-in for Blazored.Modal's IModalService: shows a component as a modal inside CascadingBlazoredModal.
using Microsoft.AspNetCore.Components;

namespace Blazored.Modal.Services;

/// <summary>
/// Shows components as modals.
/// </summary>
public interface IModalService
{
    /// <summary>
    /// Shows TComponent, given the parameters, in a modal titled title; the reference's Result
    /// completes when the modal closes.
    /// </summary>
    IModalReference Show<TComponent>(string title, ModalParameters parameters, ModalOptions options) where TComponent : IComponent;
}

/// <summary>
/// Hands every shown modal to the CascadingBlazoredModal that listens to it.
/// </summary>
internal sealed class ModalService : IModalService
{
    /// <summary>
    /// Raised for each modal shown; the modal host draws it.
    /// </summary>
    public event Action<ModalReference>? ModalShown;

    public IModalReference Show<TComponent>(string title, ModalParameters parameters, ModalOptions options) where TComponent : IComponent
    {
        RenderFragment content = builder =>
        {
            builder.OpenComponent<TComponent>(0);
            foreach (KeyValuePair<string, object> parameter in parameters.Parameters)
            {
                builder.AddAttribute(1, parameter.Key, parameter.Value);
            }
            builder.CloseComponent();
        };

        ModalReference reference = new(title, options, content);
        ModalShown?.Invoke(reference);

        return reference;
    }
}
