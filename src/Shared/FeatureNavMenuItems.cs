/*
 * Base class for menu item groups whose contents depend on the signed-in user's organisation and
 * role. It subscribes to UserEvent.UserProfileChanged on initialisation and unsubscribes on
 * Dispose. After the first render, and after any profile change, it reloads UserProfile and then
 * calls the subclass's FetchFeatureSettingsAsync, so subclasses can read UserProfile there.
 */
using System;
using System.Threading.Tasks;
using ABLEWeb.Enums;
using ABLEWeb.Events;
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared;

public abstract class FeatureNavMenuItems : ComponentBase, IDisposable
{
    private bool UserProfileChanged;

    protected override void OnInitialized()
    {
        UserEvent.UserProfileChanged += HandleUserProfileChanged;
    }

    [CascadingParameter]
    public bool NavMenuCollapsed { get; set; }

    [Inject]
    protected IFeatureService FeatureService { get; private set; }

    [Inject]
    protected IDirectoryService DirectoryService { get; private set; }

    [Inject]
    protected IOrganisationService OrganisationService { get; private set; }
    
    public UserOrganisationListItem UserProfile { get; protected set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender || UserProfileChanged)
        {
            UserProfile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            
            await FetchFeatureSettingsAsync();

            // Clearing the flag before StateHasChanged lets the render that follows skip the
            // reload, so it does not repeat.
            UserProfileChanged = false;
            StateHasChanged();
        }
    }

    protected abstract Task FetchFeatureSettingsAsync();

    private void HandleUserProfileChanged(object sender, EventArgs e)
    {
        UserProfileChanged = true;
        // Only sets the flag and asks for a render; the reload itself happens in the
        // OnAfterRenderAsync that this render triggers.
        StateHasChanged();
    }

    public void Dispose()
    {
        // Without removing the handler, the event would keep calling a disposed component.
        UserEvent.UserProfileChanged -= HandleUserProfileChanged;
    }
}
