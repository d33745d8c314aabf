/*
 * Builds the account page as a hand-written render tree inside a PageTemplate, which is given
 * InitializeViewAsync as its initialization callback. That method loads the user's claims,
 * version, current role and parent organisation into fields, and the render methods read those
 * fields. After each render, OnAfterRenderAsync checks whether initialization has finished with no
 * active role and, at most once, opens a modal that cannot be dismissed, asking the user to add or
 * select a role. Button handlers confirm through modals first and only then call the auth and
 * organisation services. Successful role changes are mirrored in the local fields, and a role
 * switch or account deletion ends with navigation away from the page.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Extensions;
using ABLEWeb.Helpers;
using ABLEWeb.Modals;
using ABLEWeb.Models;
using ABLEWeb.Pages.Account.Components;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages.Account;

/// <summary>
/// Routable at "/account"; since there is no markup file, all output comes from BuildRenderTree
/// below.
/// </summary>
[Route("/account")]
public class Account : ComponentBase
{
    /// <summary>
    /// Added with no value to each element and written literally inside the AddMarkupContent
    /// strings, so any change here must also be made in those strings.
    /// </summary>
    private const string ScopeAttribute = "b-os7gfzb8tp";
    /// <summary>
    /// Used as the last image fallback when neither a role image nor an organisation image URL is
    /// available.
    /// </summary>
    private const string PlaceholderImage = "/images/profile_placeholder.png";

    /// <summary>
    /// The injected services are set by the framework before any lifecycle or render method runs.
    /// </summary>
    [Inject]
    private IModalHelperService ModalHelperService { get; set; }
    [Inject]
    private IModalService ModalService { get; set; }
    [Inject]
    private IAuthService AuthService { get; set; }
    [Inject]
    private IOrganisationService OrganisationService { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Set only at the end of InitializeViewAsync, so OnAfterRenderAsync cannot act on half-loaded
    /// fields.
    /// </summary>
    private bool Initialized = false;
    /// <summary>
    /// Makes sure the forced add/select role modal opens at most once per component instance, even
    /// though OnAfterRenderAsync runs after every render.
    /// </summary>
    private bool RoleModalShown = false;

    #region Account Display
    /// <summary>
    /// Filled by InitializeViewAsync and read unchecked by BuildAccountContent for the image, join
    /// text and modal parameters.
    /// </summary>
    private Organisation UserParentOrganisation;
    /// <summary>
    /// Holds the role list from the user's claims; the add and remove handlers change it locally
    /// after each modal or server call succeeds.
    /// </summary>
    private List<UserOrganisationListItem> UserRoles;
    /// <summary>
    /// Null means the user has no active role; this controls the prompt heading, the active profile
    /// card, the "Select" button text and the forced modal.
    /// </summary>
    private UserOrganisationListItem UserCurrentRole;
    private string UserName;
    private string UserEmail;
    private DateTime UserJoinDate;
    /// <summary>
    /// Loaded at initialization and passed on to the organisation lookup and the password reset
    /// call.
    /// </summary>
    private ABLEVersion ABLEVersion;

    /// <summary>
    /// The sequence numbers here and in BuildAccountContent are fixed per call site so the renderer
    /// can match frames between renders; keep them constant and increasing in code order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddAttribute(1, "Heading", "Account");
        // PageTemplate receives InitializeViewAsync as a callback rather than having this
        // component load data in its own lifecycle methods.
        builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
        builder.AddAttribute(3, "ChildContent", new RenderFragment(BuildAccountContent));
        builder.CloseComponent();
    }

    /// <summary>
    /// Reads UserParentOrganisation and UserRoles without null checks, so it depends on
    /// InitializeViewAsync having filled them before this fragment renders.
    /// </summary>
    private void BuildAccountContent(RenderTreeBuilder builder)
    {
        if (UserCurrentRole == null)
        {
            builder.OpenElement(4, "h5");
            builder.AddAttribute(5, "class", "mb-3 text-center");
            builder.AddAttribute(6, ScopeAttribute);
            // Picks the prompt: "add" when UserRoles is null or empty, "select" when roles exist
            // but none is active.
            builder.AddContent(7, UserRoles.IsNullOrEmpty() ? "To use the app, please add a role" : "To use the app, please select a role");
            builder.CloseElement();
        }

        // The outer row and col stay open until the final two CloseElement calls; the cards row
        // inside them is closed just before the confirmed profiles row opens.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "row");
        builder.AddAttribute(10, ScopeAttribute);
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col");
        builder.AddAttribute(13, ScopeAttribute);

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "row");
        builder.AddAttribute(16, ScopeAttribute);

        // User details card
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-md-12 col-xl-6 mb-4");
        builder.AddAttribute(19, ScopeAttribute);
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "card account-card");
        builder.AddAttribute(22, ScopeAttribute);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "card-header bg-transparent border-0");
        builder.AddAttribute(25, ScopeAttribute);
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "card-title");
        builder.AddAttribute(28, ScopeAttribute);
        builder.OpenElement(29, "h5");
        builder.AddAttribute(30, ScopeAttribute);
        builder.OpenElement(31, "b");
        builder.AddAttribute(32, ScopeAttribute);
        builder.AddContent(33, UserName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "card-body -mt-3");
        builder.AddAttribute(37, ScopeAttribute);

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "row");
        builder.AddAttribute(40, ScopeAttribute);
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "col");
        builder.AddAttribute(43, ScopeAttribute);
        builder.OpenElement(44, "p");
        builder.AddAttribute(45, ScopeAttribute);
        builder.AddContent(46, UserEmail);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "row");
        builder.AddAttribute(50, ScopeAttribute);
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "col mb-3");
        builder.AddAttribute(53, ScopeAttribute);
        builder.OpenElement(54, "img");
        builder.AddAttribute(55, "class", "org-image");
        // Shows the organisation's web image, with PlaceholderImage as the fallback.
        builder.AddAttribute(56, "src", StringHelper.ReturnStringOrFallback(UserParentOrganisation.WebAppImageUrl, PlaceholderImage));
        builder.AddAttribute(57, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(58, " ");
        builder.OpenElement(59, "small");
        builder.AddAttribute(60, "class", "ms-2");
        builder.AddAttribute(61, "id", "userJoinDate");
        builder.AddAttribute(62, ScopeAttribute);
        builder.AddMarkupContent(63, " Joined ");
        builder.AddContent(64, UserParentOrganisation.Name);
        builder.AddContent(65, " on ");
        // The two flags are passed to the extension unchanged; the resulting text follows "Joined
        // {organisation} on ".
        builder.AddContent(66, UserJoinDate.ToLocalizedUserFriendlyString(false, true));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "row");
        builder.AddAttribute(70, ScopeAttribute);
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "col me-4");
        builder.AddAttribute(73, ScopeAttribute);
        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "class", "btn btn-main mb-3 w-100 text-white");
        // Callbacks are created with this component as the receiver, so the page re-renders after
        // the async handler finishes.
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPasswordAsync));
        builder.AddAttribute(77, ScopeAttribute);
        builder.AddContent(78, "Reset Password");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "row");
        builder.AddAttribute(82, ScopeAttribute);
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "col me-4");
        builder.AddAttribute(85, ScopeAttribute);
        builder.OpenElement(86, "button");
        builder.AddAttribute(87, "class", "btn btn-danger w-100 text-white");
        builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAccountAsync));
        builder.AddAttribute(89, ScopeAttribute);
        builder.AddContent(90, "Delete Account");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // These three closes end the card body, the card and the column of the user details card.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Active profile card
        if (UserCurrentRole != null)
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "col-md-12 col-xl-6 mb-4 d-flex flex-column");
            builder.AddAttribute(93, ScopeAttribute);
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "card account-card flex-grow-1");
            builder.AddAttribute(96, ScopeAttribute);
            // Static header markup written as one string; it contains the scope attribute value
            // literally.
            builder.AddMarkupContent(97, "<div class=\"card-header bg-transparent border-0\" b-os7gfzb8tp><div class=\"card-title\" b-os7gfzb8tp><h5 b-os7gfzb8tp><b b-os7gfzb8tp>Your Active Profile</b></h5></div></div>");

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "card-body ms-1 -mt-3");
            builder.AddAttribute(100, ScopeAttribute);
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "row");
            builder.AddAttribute(103, ScopeAttribute);
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "col");
            builder.AddAttribute(106, ScopeAttribute);

            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "card active-role-card");
            builder.AddAttribute(109, ScopeAttribute);
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "card-body");
            builder.AddAttribute(112, ScopeAttribute);
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "row");
            builder.AddAttribute(115, ScopeAttribute);
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "col-md-12");
            builder.AddAttribute(118, ScopeAttribute);

            // Candidates in order: the role's own image, then the parent organisation's image,
            // then PlaceholderImage.
            string roleImageUrl = StringHelper.ReturnStringOrFallback(UserCurrentRole.ImageUrl, UserParentOrganisation.WebAppImageUrl, PlaceholderImage);
            builder.OpenElement(119, "img");
            builder.AddAttribute(120, "class", "profile-org-image");
            builder.AddAttribute(121, "src", roleImageUrl);
            builder.AddAttribute(122, ScopeAttribute);
            builder.CloseElement();
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "profile-org-text");
            builder.AddAttribute(125, ScopeAttribute);
            builder.OpenElement(126, "b");
            builder.AddAttribute(127, ScopeAttribute);
            builder.AddContent(128, UserCurrentRole.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(130, "span");
            builder.AddAttribute(131, "class", "d-flex");
            builder.AddAttribute(132, ScopeAttribute);
            builder.OpenElement(133, "label");
            builder.AddAttribute(134, "class", "bg-blue account-role-label");
            builder.AddAttribute(135, ScopeAttribute);
            // Assumes the current role always carries a non-null Role object.
            builder.AddContent(136, UserCurrentRole.Role.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "row");
            builder.AddAttribute(140, ScopeAttribute);
            builder.OpenElement(141, "span");
            builder.AddAttribute(142, ScopeAttribute);
            builder.AddMarkupContent(143, "View our Terms and Conditions ");
            builder.OpenElement(144, "a");
            builder.AddAttribute(145, "target", "blank");
            builder.AddAttribute(146, "href", "#");
            // Suppresses the browser's default action for the "#" link, so a click only opens the
            // terms modal and does not change the URL.
            builder.AddEventPreventDefaultAttribute(147, "onclick", true);
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTermsAndConditionsModal));
            builder.AddAttribute(149, ScopeAttribute);
            builder.AddContent(150, "here.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the row holding the details and active profile cards, so the confirmed profiles
        // row below is their sibling inside the outer column.
        builder.CloseElement();

        // Confirmed profiles card
        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "row");
        builder.AddAttribute(154, ScopeAttribute);
        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "col-md-12 mb-4");
        builder.AddAttribute(157, ScopeAttribute);
        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "card account-card");
        builder.AddAttribute(160, ScopeAttribute);
        builder.AddMarkupContent(161, "<div class=\"card-header bg-transparent border-0\" b-os7gfzb8tp><div class=\"card-title\" b-os7gfzb8tp><h5 b-os7gfzb8tp><b b-os7gfzb8tp>Your Confirmed Profiles</b></h5></div></div>");

        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "card-body ms-1 -mt-3");
        builder.AddAttribute(164, ScopeAttribute);
        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "row");
        builder.AddAttribute(167, ScopeAttribute);
        builder.OpenElement(168, "div");
        builder.AddAttribute(169, "class", "col-md-12");
        builder.AddAttribute(170, ScopeAttribute);

        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "row");
        builder.AddAttribute(173, ScopeAttribute);
        builder.OpenElement(174, "div");
        builder.AddAttribute(175, "class", "col");
        builder.AddAttribute(176, ScopeAttribute);
        builder.OpenElement(177, "div");
        builder.AddAttribute(178, "class", "row");
        builder.AddAttribute(179, ScopeAttribute);
        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "col");
        builder.AddAttribute(182, ScopeAttribute);
        builder.OpenElement(183, "button");
        builder.AddAttribute(184, "class", "btn btn-main text-white mb-3 add-role-btn");
        // Passes false so this modal, opened from the button, can be closed; only the automatic
        // prompt after render passes true.
        builder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowAddRoleModalAsync(false)));
        builder.AddAttribute(186, ScopeAttribute);
        builder.AddContent(187, "Add Role");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "row");
        builder.AddAttribute(191, ScopeAttribute);
        builder.OpenElement(192, "div");
        builder.AddAttribute(193, "class", "col");
        builder.AddAttribute(194, ScopeAttribute);
        // Renders one AccountRoleCard per role in list order; an empty list renders no cards,
        // leaving only the Add Role button.
        foreach (UserOrganisationListItem role in UserRoles)
        {
            bool isActive = RoleIsActive(role);
            // The active role's card gets no switch or remove handler, while every other card gets
            // both; RemoveRoleAsync still checks on its own as a second guard.
            Func<UserOrganisationListItem, Task> switchHandler = isActive ? null : SwitchRoleAsync;
            Func<UserOrganisationListItem, Task> removeHandler = isActive ? null : RemoveRoleAsync;

            builder.OpenComponent<AccountRoleCard>(195);
            builder.AddAttribute(196, "Data", role);
            // The card's placeholder is the parent organisation's image URL, not the
            // PlaceholderImage constant.
            builder.AddAttribute(197, "PlaceholderImage", UserParentOrganisation.WebAppImageUrl);
            // When no role is active, every card's switch button reads "Select"; otherwise null is
            // passed and the card picks its own text.
            builder.AddAttribute(198, "SwitchButtonTextOverride", UserCurrentRole == null ? "Select" : null);
            builder.AddAttribute(199, "OnSwitchButtonClicked", EventCallback.Factory.Create<UserOrganisationListItem>(this, switchHandler));
            builder.AddAttribute(200, "OnRemoveButtonClicked", EventCallback.Factory.Create<UserOrganisationListItem>(this, removeHandler));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Starts all seven lookups before awaiting any of them, so they run concurrently. If any one
    /// fails, WhenAll throws before any field is set and Initialized stays false.
    /// </summary>
    private async Task InitializeViewAsync()
    {
        Task<ABLEVersion> ableVersionTask = AuthService.GetABLEVersionAsync();
        Task<string> userNameTask = AuthService.GetClaimAsync<string>(x => x.Name);
        Task<string> userEmailTask = AuthService.GetClaimAsync<string>(x => x.Email);
        Task<string> userParentOrganisationCodeTask = AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
        Task<DateTime> userJoinDateTask = AuthService.GetClaimAsync<DateTime>(x => x.CreatedTime);
        Task<List<UserOrganisationListItem>> userRolesTask = AuthService.GetClaimAsync<List<UserOrganisationListItem>>(x => x.Organisations);
        Task<UserOrganisationListItem> userCurrentRoleTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();

        await Task.WhenAll(ableVersionTask, userNameTask, userEmailTask, userParentOrganisationCodeTask, userJoinDateTask, userRolesTask, userCurrentRoleTask);

        // Reading Result cannot block here, since WhenAll has already completed every task.
        ABLEVersion = ableVersionTask.Result;
        UserName = userNameTask.Result;
        UserEmail = userEmailTask.Result;
        UserRoles = userRolesTask.Result;
        UserCurrentRole = userCurrentRoleTask.Result;
        UserJoinDate = userJoinDateTask.Result;

        // Runs after the others because it needs both the parent organisation code claim and the
        // loaded ABLEVersion.
        UserParentOrganisation = await OrganisationService.GetOrganisationAsync(userParentOrganisationCodeTask.Result, ABLEVersion);

        Initialized = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Example: after initialization with no active role and zero roles, the add role modal
        // opens; with roles [A, B] and none active, the select modal opens instead. On later
        // renders the flag stops both from opening again.
        if(!RoleModalShown && Initialized && UserCurrentRole == null)
        {
            // The flag is set before the modal opens, because the await holds until the modal
            // returns a result and the page renders again in between.
            RoleModalShown = true;
            if(UserRoles.Count == 0)
            {
                await ShowAddRoleModalAsync(true);
            }
            else
            {
                await ShowSelectRoleModalAsync(true);
            }
        }
    }

    /// <summary>
    /// Not awaited: the modal is shown and the method returns at once, since its result is never
    /// used.
    /// </summary>
    private void ShowTermsAndConditionsModal()
    {
        ModalOptions options = ModalHelperService.GetDefaultOptions();
        // Overrides the defaults so this informational modal can be closed by the button or a
        // background click.
        options.HideCloseButton = false;
        options.DisableBackgroundCancel = false;
        ModalParameters parameters = new();
        parameters.Add("ShowButtons", false);
        ModalService.Show<TermsAndConditionsModal>("Terms & Conditions", parameters, options);
    }

    /// <summary>
    /// With preventClose true, the modal can be dismissed neither by the close button nor by
    /// clicking the background.
    /// </summary>
    private async Task ShowSelectRoleModalAsync(bool preventClose)
    {
        ModalOptions options = ModalHelperService.GetDefaultOptions();
        if (preventClose)
        {
            options.DisableBackgroundCancel = true;
            options.HideCloseButton = true;
        }

        ModalParameters parameters = new();
        parameters.Add("ParentOrganisation", UserParentOrganisation);
        parameters.Add("ShowRoleSwitcher", true);
        parameters.Add("Description", $"Add another role to your account. For access, enter code provided by {UserParentOrganisation.Name}.");
        ModalResult result = await ModalService.Show<RoleManagementModal>("Select a Role", parameters, options).Result;

        // A confirmed result carries the chosen role in Data, which is cast and handed to
        // SwitchRoleAsync, so the choice is saved and navigation to home follows.
        if (result.Confirmed)
        {
            UserOrganisationListItem newRole = (UserOrganisationListItem)result.Data;
            await SwitchRoleAsync(newRole);
        }
    }

    /// <summary>
    /// Used both by the Add Role button and by the forced prompt when the user has no roles.
    /// </summary>
    private async Task ShowAddRoleModalAsync(bool preventClose)
    {
        ModalOptions options = ModalHelperService.GetDefaultOptions();
        if (preventClose)
        {
            options.DisableBackgroundCancel = true;
            options.HideCloseButton = true;
        }

        ModalParameters parameters = new();
        parameters.Add("ParentOrganisation", UserParentOrganisation);
        parameters.Add("ShowRoleSwitcher", false);
        parameters.Add("Description", "Enter the role's 4-digit code provided by your admin:");
        ModalResult result = await ModalService.Show<RoleManagementModal>("Add Role", parameters, options).Result;

        if (result.Confirmed)
        {
            UserOrganisationListItem newRole = (UserOrganisationListItem)result.Data;
            // Only the local list changes here, and no check is made for a role already present in
            // it.
            UserRoles.Add(newRole);
            ModalHelperService.ShowActionResult(true, "Role added.");
            // Needed because, on the OnAfterRenderAsync path, no event callback exists to trigger
            // a re-render after the list changes.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Blocks removal of the active role, asks for confirmation, then removes the role on the
    /// server before touching the local list.
    /// </summary>
    private async Task RemoveRoleAsync(UserOrganisationListItem pairing)
    {
        if (RoleIsActive(pairing))
        {
            var parameters = new MessageModalParameters()
            {
                Content = "You cannot remove your active role."
            };
            ModalHelperService.ShowMessage(parameters);
            return;
        }

        var confirmationParameters = new ConfirmationModalParameters()
        {
            Dangerous = true,
            Message = "This action will remove this role from your account and it can only be added again by entering the role code. Please note, this will remove the role from the mobile app as well.",
            ConfirmationButtonText = "Remove Role",
            CancellationButtonText = "Cancel"
        };

        ModalResult confirmation = await ModalHelperService.ShowConfirmationAsync(confirmationParameters);

        if (confirmation.Confirmed)
        {
            try
            {
                var organisationRoleDto = new OrganisationManagementDto(pairing);
                await OrganisationService.RemoveOrganisationAndRoleAsync(organisationRoleDto);
                // Runs only after the server call succeeds; pairing comes from the rendered
                // UserRoles list, so Remove finds it. If the call throws, the list stays as it
                // was.
                UserRoles.Remove(pairing);
                ModalHelperService.ShowActionResult(true, "Role removed.");
            }
            catch (HttpResponseException ex)
            {
                // Display any errors
                ModalHelperService.ShowError(ex);
            }
        }
    }

    /// <summary>
    /// Saves the choice on the server first; if that call throws, UserCurrentRole is not changed
    /// and no navigation happens.
    /// </summary>
    private async Task SwitchRoleAsync(UserOrganisationListItem pairing)
    {
        // Set the Org Role as current
        OrganisationManagementDto organisationRole = new OrganisationManagementDto(pairing);
        await OrganisationService.SetCurrentOrganisationAndRoleAsync(organisationRole);
        UserCurrentRole = pairing;
        // Waits for the success modal to close, by confirmation or cancellation; both outcomes
        // lead to the home page.
        ModalResult result = await ModalHelperService.ShowActionResult(true, $"{pairing.Role.Name} is now your active role.").Result;
        if (result.Cancelled || result.Confirmed)
        {
            NavigationManager.NavigateTo("home");
        }
    }

    /// <summary>
    /// A role is active only when both the role id and the organisation code match. Example: role
    /// id 3 under codes "A" and "B" with current (3, "A") makes only the "A" entry active. With no
    /// current role, nothing is active.
    /// </summary>
    private bool RoleIsActive(UserOrganisationListItem pairing)
    {
        return UserCurrentRole != null && UserCurrentRole.Role.Id == pairing.Role.Id && UserCurrentRole.OrganisationCode == pairing.OrganisationCode;
    }

    /// <summary>
    /// The try covers the confirmation modal too, but only HttpResponseException is caught and
    /// shown as a failed action result.
    /// </summary>
    private async Task DeleteAccountAsync()
    {
        try
        {
            var confirmationParameters = new ConfirmationModalParameters()
            {
                Dangerous = true,
                Message = "Are you sure you wish to permanently delete your account? This action cannot be undone and will remove account access across all platforms.",
                ConfirmationButtonText = "Delete",
                CancellationButtonText = "Cancel"
            };

            ModalResult confirmation = await ModalHelperService.ShowConfirmationAsync(confirmationParameters);

            if (confirmation.Confirmed)
            {
                await AuthService.DeleteAccountAsync();
                // An empty relative URI resolves to the app's base address, leaving the page of an
                // account that no longer exists.
                NavigationManager.NavigateTo(string.Empty);
            }
        }
        catch (HttpResponseException ex)
        {
            ModalHelperService.ShowActionResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Uses a non-dangerous confirmation titled "Reset Password", then starts the reset for the
    /// loaded email and parent organisation code.
    /// </summary>
    private async Task ResetPasswordAsync()
    {
        try
        {
            var confirmationParameters = new ConfirmationModalParameters()
            {
                Message = "You will receive an email with further instructions. Please note, this will change the password across all platforms.",
                ConfirmationButtonText = "Send Email",
                CancellationButtonText = "Cancel"
            };

            ModalResult confirmation = await ModalHelperService.ShowConfirmationAsync(confirmationParameters, "Reset Password");

            if (confirmation.Confirmed)
            {
                BeginResetPasswordDto beginResetPasswordDto = new()
                {
                    Email = UserEmail,
                    ParentOrganisationCode = UserParentOrganisation.Code
                };
                // Uses the ABLEVersion loaded at initialization, as the organisation lookup does.
                await AuthService.BeginResetPasswordAsync(beginResetPasswordDto, ABLEVersion);
                ModalHelperService.ShowActionResult(true, "Please check your email to reset your password.");
            }
        }
        catch (HttpResponseException ex)
        {
            ModalHelperService.ShowActionResult(false, ex.Message);
        }
    }
    #endregion
}
