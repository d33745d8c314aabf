/*
 * Card for one Resource that sends the user to its link when activated, either through in-app
 * navigation or, for absolute URLs, through a JS helper.
 */
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.Resources
{
    public partial class ResourceSelectionCard : ComponentBase
    {
        [Parameter, EditorRequired]
        public Resource Data { get; set; }

        protected override void OnParametersSet()
        {
            if (Data is null)
                throw new ArgumentNullException(nameof(Data));
        }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IJSHelperService JsHelperService { get; set; }

        private async Task RedirectAsync()
        {
            var url = Data.Link;

            // Links starting with a forward slash or backslash are treated as app-relative and use
            // Blazor navigation; any other link is passed to the JS helper with true as its second
            // argument.
            if (url.StartsWith('/') || url.StartsWith('\\'))
            {
                NavigationManager.NavigateTo(url);
                return;
            }

            await JsHelperService.NavigateToAbsoluteUrlAsync(url, true);
        }
    }
}
