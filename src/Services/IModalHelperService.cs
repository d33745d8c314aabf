/*
 * Shows modal dialogs through Blazored.Modal: a locked digital test notice, multi-button choices,
 * confirmations, messages, action results and errors, and it also supplies default options. The
 * Task<ModalResult> methods hand back the modal's result, while the IModalReference ones hand back
 * the open modal itself.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Constants;
using ABLEWeb.Models;
using ABLEWeb.Modals;
using Blazored.Modal;
using Blazored.Modal.Services;

namespace ABLEWeb.Services
{
    public interface IModalHelperService
    {
        Task ShowDigitalTestLockedModalAsync(Course course, IModalService modalService = null);
        Task<ModalResult> ShowMultiButtonModalAsync(MultiButtonModalParameters modalParameters, string title = null, IModalService modalService = null);
        public IModalReference ShowActionResult(bool success, string message, string title = null, IModalService modalService = null);
        Task<ModalResult> ShowConfirmationAsync(ConfirmationModalParameters modalParameters, string title = null, IModalService modalService = null);
        Task<ModalResult> ShowMessageAsync(MessageModalParameters modalParameters, string title = null, IModalService modalService = null);
        IModalReference ShowMessage(MessageModalParameters modalParameters, string title = null, IModalService modalService = null);
        /// <summary>
        /// Every method except GetDefaultOptions takes an optional IModalService, which defaults to
        /// null.
        /// </summary>
        IModalReference ShowError(Exception exception, IModalService modalService = null);
        ModalOptions GetDefaultOptions();
    }
}
