/*
 * Shows a modal form in which the user enters a PIN code, choosing an organisation first when
 * there is more than one option, and adds an organisation-and-role pairing through
 * OrganisationService. OnInitializedAsync loads the version, resolves the parent organisation,
 * works out the organisation options and the PIN length, then sets State to Loaded, or to Failed
 * on an HttpResponseException; BuildRenderTree draws the error, the loading note or the form from
 * State. With ShowRoleSwitcher off, a successful add closes the modal with the new pairing. With
 * it on, the modal stays open, the pairing joins the user's other roles, and picking a role card
 * closes the modal with that role.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ABLEWeb.Common.Enums;
using ABLEWeb.Common.Extensions;
using ABLEWeb.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Pages.Account.Components;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using MShortt.NET.Helpers.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.Modal.Services;
using ComponentState = ABLEWeb.Enums.ComponentState;

namespace ABLEWeb.Modals
{
    public class RoleManagementModal : Modal
    {
        #region Constructor

        public RoleManagementModal()
        {
            // The model is created once and the field is readonly, so the EditForm keeps the same
            // instance across renders and the organisation code and PIN edits accumulate on it.
            AddRoleViewModel = new OrganisationManagementDto();
        } 

        #endregion

        #region Parameters

            /// <summary>
            /// Off shows a Cancel button and closes on a successful add; on hides Cancel, loads the
            /// user's other roles and keeps the modal open after an add.
            /// </summary>
            [Parameter]
            public bool ShowRoleSwitcher { get; set; }

            /// <summary>
            /// When left null, OnInitializedAsync fetches it from the domain parent organisation
            /// claim; its Code and WebAppImageUrl are read later, so it must be set by then.
            /// </summary>
            [Parameter]
            public Organisation ParentOrganisation { get; set; }

            [Parameter]
            public string Description { get; set; }

        #endregion

        #region User Interface Controls

            private readonly OrganisationManagementDto AddRoleViewModel;

            /// <summary>
            /// Null unless the version has the organisation hierarchy system, since only that path
            /// runs FetchChildOrganisationsAsync.
            /// </summary>
            private IEnumerable<OrganisationSearchItem> AddRoleOrganisationOptions;

            private string AddRoleErrorMessage;

            /// <summary>
            /// Set by every keydown to tell the browser whether to block that key's default action,
            /// which keeps the PIN field to digits and a few editing keys.
            /// </summary>
            private bool LoginCodeFieldKeyDownPreventDefault;

            /// <summary>
            /// Stays null when PinCode has no MaxLengthAttribute; the placeholder then reads
            /// "-Digit PIN code" and Blazor omits the null maxlength attribute.
            /// </summary>
            private int? LoginCodeFieldMaxLength;

            /// <summary>
            /// Appended to by AddRoleAsync in switcher mode, so it has to be a mutable list.
            /// </summary>
            private IList<UserOrganisationListItem> UserRoles;

            private UserOrganisationListItem UserCurrentRole;

        #endregion

        #region Fields

            private ABLEVersion ABLEVersion;

            /// <summary>
            /// Bound to the submit button's disabled attribute while AddRoleAsync awaits the
            /// service.
            /// </summary>
            private bool SubmissionInProgress;

            private ComponentState State;

        #endregion

        #region Layout

            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "id", "add-role-container");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "row");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "col");

                // Only these three states produce content; any other value leaves the column
                // empty.
                switch (State)
                {
                    case ComponentState.Failed:
                        builder.OpenComponent<ErrorMessage>(6);
                        builder.AddAttribute(7, "Message", "An error occurred. Please try again.");
                        builder.CloseComponent();
                        break;

                    case ComponentState.Loading:
                        builder.AddMarkupContent(8, "<p>Loading...</p>");
                        break;

                    case ComponentState.Loaded:
                        if (!string.IsNullOrWhiteSpace(Description))
                        {
                            builder.OpenElement(9, "p");
                            builder.AddContent(10, Description);
                            builder.CloseElement();
                        }

                        // OnValidSubmit means AddRoleAsync runs only after
                        // DataAnnotationsValidator has passed the model's attributes; the child
                        // content ignores the EditContext and reads component fields directly.
                        builder.OpenComponent<EditForm>(11);
                        builder.AddAttribute(12, "Model", AddRoleViewModel);
                        builder.AddAttribute(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddRoleAsync));
                        builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildAddRoleForm));
                        builder.CloseComponent();
                        break;
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            private void BuildAddRoleForm(RenderTreeBuilder builder)
            {
                builder.OpenComponent<DataAnnotationsValidator>(0);
                builder.CloseComponent();

                // A single option has already been preselected by OnInitializedAsync, so the
                // selector appears only when there is a real choice; with no options nothing is
                // drawn and OrganisationCode stays unset.
                if (AddRoleOrganisationOptions != null && AddRoleOrganisationOptions.Count() > 1)
                {
                    builder.OpenElement(1, "div");
                    builder.AddAttribute(2, "class", "row mb-3");
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "col");
                    builder.OpenElement(5, "select");
                    builder.AddAttribute(6, "class", "textboxCSS");
                    // The disabled placeholder starts selected, so OrganisationCode is set only
                    // once the user changes the selection.
                    builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => AddRoleViewModel.OrganisationCode = x.Value.ToString()));

                    builder.OpenElement(8, "option");
                    builder.AddAttribute(9, "value");
                    builder.AddAttribute(10, "disabled");
                    builder.AddAttribute(11, "selected");
                    builder.AddContent(12, "Please select an organisation");
                    builder.CloseElement();

                    foreach (var option in AddRoleOrganisationOptions)
                    {
                        builder.OpenElement(13, "option");
                        builder.AddAttribute(14, "value", option.Code);
                        builder.AddContent(15, option.Name);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(16, "input");
                // For a MaxLength of 6 this reads "6-Digit PIN code".
                builder.AddAttribute(17, "placeholder", LoginCodeFieldMaxLength + "-Digit PIN code");
                builder.AddAttribute(18, "class", "textboxCSS");
                builder.AddAttribute(19, "maxlength", LoginCodeFieldMaxLength);
                builder.AddAttribute(20, "type", "text");
                builder.AddAttribute(21, "value", AddRoleViewModel.PinCode);
                // The DOM change event fires when the value is committed, on blur or Enter, so
                // PinCode updates then and any earlier server error is cleared at the same time.
                builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleLoginCodeChanged(x.Value.ToString())));
                builder.AddAttribute(23, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleLoginCodeFieldKeyDown));
                // In WebAssembly the keydown handler runs, and the field re-renders, before the
                // browser reads this flag, so each key is judged by its own keydown.
                builder.AddEventPreventDefaultAttribute(24, "onkeydown", LoginCodeFieldKeyDownPreventDefault);
                builder.CloseElement();

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "row");
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "col");

                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "submit");
                builder.AddAttribute(31, "class", "btn btn-main d-block w-100 mt-3");
                builder.AddAttribute(32, "disabled", SubmissionInProgress);
                builder.AddContent(33, "Enter Code");
                builder.CloseElement();

                if (!ShowRoleSwitcher)
                {
                    builder.OpenElement(34, "button");
                    builder.AddAttribute(35, "type", "button");
                    builder.AddAttribute(36, "class", "btn btn-secondary d-block w-100 mt-3");
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ModalInstance.CancelAsync()));
                    builder.AddContent(38, "Cancel");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();

                // The validation summary and the server error are shown one at a time; while
                // AddRoleErrorMessage holds text, validation messages stay hidden until
                // HandleLoginCodeChanged clears it.
                if (string.IsNullOrWhiteSpace(AddRoleErrorMessage))
                {
                    builder.OpenComponent<ValidationSummary>(39);
                    builder.AddAttribute(40, "class", "mt-3");
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(41, "<br>\n<br>\n");
                    builder.OpenComponent<ErrorMessage>(42);
                    builder.AddAttribute(43, "Large", false);
                    builder.AddAttribute(44, "Message", AddRoleErrorMessage);
                    builder.CloseComponent();
                }

                // ShowRoleSwitcher is checked too because UserRoles is loaded only in that mode.
                if (ShowRoleSwitcher && UserRoles.IsNotNullAndHasAny())
                {
                    builder.AddMarkupContent(45, "<hr>\n");
                    builder.AddMarkupContent(46, "<p>Please choose which role you would like to access</p>\n");
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "row");
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "col");

                    foreach (var role in UserRoles)
                    {
                        builder.OpenComponent<AccountRoleCard>(51);
                        builder.AddAttribute(52, "Data", role);
                        builder.AddAttribute(53, "OnSwitchButtonClicked", EventCallback.Factory.Create<UserOrganisationListItem>(this, HandleRoleSelectedAsync));
                        // "Select Role" is passed only when the user has no current role.
                        builder.AddAttribute(54, "SwitchButtonTextOverride", UserCurrentRole == null ? "Select Role" : string.Empty);
                        // ParentOrganisation is non-null here because OnInitializedAsync fetches
                        // it when it is not supplied.
                        builder.AddAttribute(55, "PlaceholderImage", ParentOrganisation.WebAppImageUrl);
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

        #endregion

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The version comes first: both fetch helpers pass it to the service, and it
                // decides between the hierarchy and flat branches below.
                ABLEVersion = await AuthService.GetABLEVersionAsync();

                if (ShowRoleSwitcher)
                {
                    await FetchRoleDataAsync();
                }

                // The parent has to be resolved before the branch below, which reads its Code on
                // either path.
                if (ParentOrganisation == null)
                {
                    await FetchParentOrganisationAsync();
                }

                if (ABLEVersion.HasOrganisationHierarchySystem())
                {
                    await FetchChildOrganisationsAsync();

                    // One option is preselected because the selector is not drawn for a single
                    // option.
                    if (AddRoleOrganisationOptions.Count() == 1)
                    {
                        AddRoleViewModel.OrganisationCode = AddRoleOrganisationOptions.First().Code;
                    }
                }
                else
                {
                    AddRoleViewModel.OrganisationCode = ParentOrganisation.Code;
                }

                // Reflection reads the MaxLengthAttribute off PinCode; the null-conditional leaves
                // the length null when the attribute is absent.
                LoginCodeFieldMaxLength = AddRoleViewModel.GetType().GetProperty(nameof(AddRoleViewModel.PinCode)).GetCustomAttribute<MaxLengthAttribute>()?.Length;

                State = ComponentState.Loaded;
            }
            catch (HttpResponseException)
            {
                // Only HttpResponseException lands here; other exceptions propagate without State
                // being set.
                State = ComponentState.Failed;
            }
        }

        #region Events

            private void HandleLoginCodeFieldKeyDown(KeyboardEventArgs e)
            {
                // && binds tighter than ||, so a key is blocked when Alt or Shift is held, or when
                // it is none of Backspace, Enter or Tab and its code does not start with "Digit".
                // Example: top-row 5 has code "Digit5" and passes; Shift+5 is blocked; numpad 5
                // has code "Numpad5" and is blocked, as are the arrow keys.
                LoginCodeFieldKeyDownPreventDefault = e.AltKey || e.ShiftKey || e.Key != "Backspace" && e.Key != "Enter" && e.Key != "Tab" && !e.Code.StartsWith("Digit");
            }

            private void HandleLoginCodeChanged(string code)
            {
                // Clearing the error brings the validation summary back once the user edits the
                // code.
                AddRoleErrorMessage = null;

                AddRoleViewModel.PinCode = code;
            }

            private async Task AddRoleAsync()
            {
                SubmissionInProgress = true;

                try
                {
                    // A thrown HttpResponseException skips the success steps and shows its message
                    // in the form instead.
                    var pairing = await OrganisationService.AddOrganisationAndRoleAsync(AddRoleViewModel);
                    var result = Blazored.Modal.Services.ModalResult.Ok(pairing);

                    if (ShowRoleSwitcher)
                    {
                        // The modal stays open in this mode, so the PIN is cleared for another
                        // entry and the new pairing shows up as one more selectable role card.
                        AddRoleViewModel.PinCode = null;

                        UserRoles.Add(pairing);
                    }
                    else
                    {
                        await ModalInstance.CloseAsync(result);
                    }
                }
                catch (HttpResponseException ex)
                {
                    AddRoleErrorMessage = ex.Message;
                }

                SubmissionInProgress = false;
            }

            private async Task HandleRoleSelectedAsync(UserOrganisationListItem pairing)
            {
                // The chosen pairing is the result data for the caller.
                var result = Blazored.Modal.Services.ModalResult.Ok(pairing);

                await ModalInstance.CloseAsync(result);
            }

        #endregion

        private async Task FetchRoleDataAsync()
        {
            var userRolesTask = AuthService.GetClaimAsync<List<UserOrganisationListItem>>(x => x.Organisations);
            var userCurrentRoleTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();

            // Both lookups run concurrently, and WhenAll has finished before .Result is read, so
            // those reads do not block.
            await Task.WhenAll(userRolesTask, userCurrentRoleTask);

            UserCurrentRole = userCurrentRoleTask.Result;
            // A pairing is kept when either its role Id or its organisation code differs from the
            // current one. Example: a current role of (role 2, org A) removes only (2, A), keeping
            // (2, B) and (3, A).
            UserRoles = UserCurrentRole == null
                        ? userRolesTask.Result
                        : userRolesTask.Result
                            .Where(x => UserCurrentRole.Role.Id != x.Role.Id
                                     || UserCurrentRole.OrganisationCode != x.OrganisationCode)
                            .ToList(); // Remove the user's current organisation and role from the list.
        }

        private async Task FetchParentOrganisationAsync()
        {
            // The parent's code comes from the user's claims and is resolved against the loaded
            // version.
            var organisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            ParentOrganisation = await OrganisationService.GetOrganisationAsync(organisationCode, ABLEVersion);
        }

        private async Task FetchChildOrganisationsAsync()
        {
            var childOrganisations = new List<ChildOrganisationIdentifiers>();
            // Standalone organisations leave the parent organisation itself and authority
            // organisations out of the lookup.
            var standalone = await OrganisationService.StandaloneOrganisationAsync(ParentOrganisation.Code, ABLEVersion);
            var children = await OrganisationService.GetChildOrganisationIdentifiersAsync(ParentOrganisation.Code
                                                                                          , includeParentOrganisation: !standalone
                                                                                          , includeAuthorityOrganisations: !standalone
                                                                                          , ABLEVersion);

            childOrganisations.AddRange(children);

            // Options are sorted by Name; OrderBy is lazy, so each Count(), First() and render
            // loop enumerates the list again.
            AddRoleOrganisationOptions = childOrganisations
                                            .Select(x => new OrganisationSearchItem
                                            (
                                                x
                                            , ABLEVersion
                                            ))
                                            .OrderBy(x => x.Name);
        }

        #region Injectables

            [Inject]
            private IModalHelperService ModalHelperService { get; set; }

            [Inject]
            private IOrganisationService OrganisationService { get; set; }

            [Inject]
            private IAuthService AuthService { get; set; }

        #endregion
    }
}
