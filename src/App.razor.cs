/*
 * Registers a browser window resize handler once, after the root component's first render, because
 * script interop is only usable after the component has rendered.
 */
using System;
using System.Threading.Tasks;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace ABLEWeb
{
    public partial class App : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JS.InvokeVoidAsync("registerDotNetWindowResizeEvent");
            }
        }
    }
}
