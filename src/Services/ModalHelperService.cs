/*
 * Shows the app's standard modals through Blazored.Modal's IModalService. All paths meet in Show,
 * which wraps the caller's parameters object under the key "Parameters", picks the caller's modal
 * service or the injected one, and shows the modal with default options. The Async methods await
 * the modal reference's Result, so they finish only once the user closes or cancels; the others
 * return the reference at once.
 */
using ABLEWeb.Models;
using ABLEWeb.Modals;
using Blazored.Modal;
using Blazored.Modal.Services;

namespace ABLEWeb.Services
{
    /// <summary>
    /// Shows the app's standard modals through Blazored.Modal; a null modalService parameter uses
    /// the injected one.
    /// </summary>
    public class ModalHelperService : IModalHelperService
    {
        private readonly IModalService ModalService;

        public ModalHelperService(IModalService modalService)
        {
            ModalService = modalService;
        }

        #region Modals

        /// <summary>
        /// Shown as a message with a fixed title; course must not be null, as its Name is read for
        /// the text.
        /// </summary>
        public async Task ShowDigitalTestLockedModalAsync(Course course, IModalService modalService = null)
        {
            var parameters = new MessageModalParameters
            {
                Content = $"The digital test for {course.Name} is locked. Complete the first module of the course to unlock it."
            };

            await ShowMessageAsync(parameters, "Digital Test Locked", modalService);
        }

        public async Task<ModalResult> ShowMultiButtonModalAsync(MultiButtonModalParameters modalParameters, string title = null, IModalService modalService = null)
        {
            // Result completes when the modal closes or is cancelled; inspect its cancelled state
            // to tell the two apart.
            return await Show<MultiButtonModal>(modalParameters, title, modalService).Result;
        }

        /// <summary>
        /// A message titled "Success" or "Error" unless a title is given.
        /// </summary>
        public IModalReference ShowActionResult(bool success, string message, string title = null, IModalService modalService = null)
        {
            var parameters = new MessageModalParameters
            {
                Content = message
            };

            // For example, success false with no title gives "Error"; a given title wins over
            // both.
            return ShowMessage(parameters, title ?? (success ? "Success" : "Error"), modalService);
        }

        public async Task<ModalResult> ShowConfirmationAsync(ConfirmationModalParameters modalParameters, string title = null, IModalService modalService = null)
        {
            // A null title becomes "Are you sure?"; the caller gets the ConfirmationModal's Ok or
            // cancelled result.
            return await Show<ConfirmationModal>(modalParameters, title ?? "Are you sure?", modalService).Result;
        }

        public async Task<ModalResult> ShowMessageAsync(MessageModalParameters modalParameters, string title = null, IModalService modalService = null)
        {
            return await ShowMessage(modalParameters, title, modalService).Result;
        }

        public IModalReference ShowMessage(MessageModalParameters modalParameters, string title = null, IModalService modalService = null)
        {
            return Show<MessageModal>(modalParameters, title, modalService);
        }

        public IModalReference ShowError(Exception exception, IModalService modalService = null)
        {
            // Only the exception's Message is shown; its type and stack trace are not.
            return ShowActionResult(false, exception.Message, null, modalService);
        }

        /// <summary>
        /// The modal closes from its close button or a click on the background.
        /// </summary>
        public ModalOptions GetDefaultOptions()
        {
            // A new ModalOptions each call, so a caller changing the returned object never alters
            // the options of later modals.
            return new ModalOptions();
        }

        #endregion

        /// <summary>
        /// Shows a modal whose body takes its settings as the Parameters parameter.
        /// </summary>
        private IModalReference Show<TModal>(object modalParameters, string title, IModalService modalService) where TModal : Modal
        {
            var parameters = new ModalParameters();
            // The key must match the [Parameter] property named Parameters on the modal component,
            // as on ConfirmationModal and MessageModal; a different name would leave that property
            // null.
            parameters.Add("Parameters", modalParameters);

            // A null title is shown as an empty one.
            return (modalService ?? ModalService).Show<TModal>(title ?? string.Empty, parameters, GetDefaultOptions());
        }
    }
}
