/*
 * Handles the registration form: submitting runs validation, then asks for acceptance of the terms
 * and conditions in a modal, and only if both pass maps the view model to a RegistrationDto and
 * sends it with the chosen organisation's ABLE version. A server error shows a result modal, while
 * success stores the organisation as the domain preset and opens the account page.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Modals;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using AutoMapper;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ABLEWeb.Pages
{
    [Route("/register")]
    public partial class Register : SplashPageWithDomainSelector<RegistrationViewModel>
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IJSHelperService JavaScriptHelperService { get; set; }
        [Inject] private IAuthService AuthService { get; set; }
        [Inject] private IMapper Mapper { get; set; }
        [Inject] private IModalService ModalService { get; set; }

        /// <summary>
        /// True while a submission is being processed; cleared at the end whether validation,
        /// acceptance or registration failed.
        /// </summary>
        private bool Registering;

        private async Task RegisterUserAsync()
        {
            Registering = true;

            var isValid = EditContext.Validate();

            if (isValid)
            {
                isValid = await UserAcceptedTermsAndConditionsAsync();
            }
            
            if (isValid)
            {
                var registrationSuccessful = false;
                try
                {
                    // Finds the organisation whose code the user picked, and First needs a match
                    // in Organisations.
                    var ableVersion = Organisations!.First(x => x.Code == ViewModel.ParentOrganisationCode).ABLEVersion;
                    var registrationData = Mapper.Map<RegistrationDto>(ViewModel);
                    await AuthService.RegisterAsync(registrationData, ableVersion);
                    registrationSuccessful = true;
                }
                catch (HttpResponseException ex)
                {
                    // registrationSuccessful stays false here, so the user stays on the page with
                    // no preset stored.
                    ModalHelperService.ShowActionResult(false, ex.Message, null);
                }

                if (registrationSuccessful)
                {
                    await PresetService.SetDomainPresetAsync(ViewModel.ParentOrganisationCode);
                    NavigationManager.NavigateTo("/account");
                }
            }

            Registering = false;
        }

        private async Task<bool> UserAcceptedTermsAndConditionsAsync()
        {
            // With the close button and background click disabled, only the modal's own buttons
            // can close it.
            var options = new ModalOptions()
            {
                HideCloseButton = true,
                DisableBackgroundCancel = true,
                Class = "blazored-modal size-medium"
            };

            var parameters = new ModalParameters();
            parameters.Add("ShowButtons", true);

            var formModal = ModalService.Show<TermsAndConditionsModal>("Terms & Conditions", parameters, options);
            var result = await formModal.Result;

            // Any close that is not a cancel counts as acceptance.
            return !result.Cancelled;
        }
    }
}
