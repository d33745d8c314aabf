// Stand-in for Blazored.Modal's CascadingBlazoredModal: the host that draws the modals IModalService shows.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazored.Modal;

/// <summary>
/// Renders its child content, then every open modal on top of it: a background, and a box with
/// the title, a close button and the shown component, to which the modal's BlazoredModalInstance
/// cascades.
/// </summary>
public class CascadingBlazoredModal : ComponentBase, IDisposable
{
    private readonly List<BlazoredModalInstance> OpenModals = new();

    [Inject]
    private IModalService ModalService { get; set; } = default!;

    /// <summary>
    /// Extra CSS class of each modal's background.
    /// </summary>
    [Parameter]
    public string? OverlayCustomClass { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    #region Lifecycle
    protected override void OnInitialized()
    {
        ((ModalService)ModalService).ModalShown += HandleModalShown;
    }

    public void Dispose()
    {
        ((ModalService)ModalService).ModalShown -= HandleModalShown;
    }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent);

        foreach (BlazoredModalInstance modal in OpenModals)
        {
            ModalOptions options = modal.Reference.Options;

            builder.OpenElement(1, "div");
            builder.SetKey(modal);
            builder.AddAttribute(2, "class", "blazored-modal-container");
            builder.AddAttribute(3, "style", "position: fixed; inset: 0; z-index: 1000; display: flex; align-items: flex-start; justify-content: center; padding-top: 10vh;");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", $"blazored-modal-overlay {OverlayCustomClass}");
            builder.AddAttribute(6, "style", "position: absolute; inset: 0; background: rgba(0, 0, 0, 0.5);");
            // In this stub the background click and close button depend only on each modal's own
            // ModalOptions, whereas Blazored.Modal's CascadingBlazoredModal also takes parameters
            // such as DisableBackgroundCancel and HideCloseButton that act as defaults for every
            // modal.
            if (!options.DisableBackgroundCancel)
            {
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, modal.CancelAsync));
            }
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", options.Class ?? "blazored-modal");
            builder.AddAttribute(10, "role", "dialog");
            builder.AddAttribute(11, "style", "position: relative; background: #fff; padding: 1rem; max-width: 90%; max-height: 90%; overflow: auto;");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "blazored-modal-header");
            builder.OpenElement(14, "h3");
            builder.AddAttribute(15, "class", "blazored-modal-title");
            builder.AddContent(16, modal.Reference.Title);
            builder.CloseElement();
            if (!options.HideCloseButton)
            {
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "class", "blazored-modal-close");
                builder.AddAttribute(20, "aria-label", "Close");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, modal.CancelAsync));
                builder.AddContent(22, "×");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<CascadingValue<BlazoredModalInstance>>(23);
            builder.AddAttribute(24, "Value", modal);
            builder.AddAttribute(25, "IsFixed", true);
            builder.AddAttribute(26, "ChildContent", modal.Reference.Content);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    #region Private Methods
    private void HandleModalShown(ModalReference reference)
    {
        _ = InvokeAsync(() =>
        {
            OpenModals.Add(new BlazoredModalInstance(reference, CloseAsync));
            StateHasChanged();
        });
    }

    /// <summary>
    /// Removes the modal, then hands its result to whoever awaits it.
    /// </summary>
    private async Task CloseAsync(BlazoredModalInstance modal, ModalResult result)
    {
        await InvokeAsync(() =>
        {
            OpenModals.Remove(modal);
            StateHasChanged();
        });

        modal.Reference.Complete(result);
    }
    #endregion
}
