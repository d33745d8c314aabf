/*
 * Menu entry that navigates when activated. It first resets table filter defaults, then uses the
 * client-side router or a full page load.
 */
using System.Threading.Tasks;
using ABLEWeb.Events;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared;

public partial class NavMenuLinkItem : NavMenuItem
{
    [Inject]
    public NavigationManager NavManager { get; set; }
    [Parameter]
    public string SubText { get; set; }

    [Parameter] 
    public bool IsAbsoluteLink { get; set; }

    [Parameter] 
    public bool IsSmallPreviewCard { get; set; }

    [Parameter] 
    public bool ExternalRedirect { get; set; }

    private async Task NavigateToLink()
    {
        // Raised before either kind of navigation, so the next table page starts from its default
        // filters.
        TableFilteringEvent.OnSetDefaultsForTableFilter(null);
        
        if (ExternalRedirect)
        {
            // forceLoad makes the browser load the URL itself instead of going through Blazor's
            // router.
            NavManager.NavigateTo(Link, forceLoad: true);
            return;
        }

        NavManager.NavigateTo(Link);
    }
}
