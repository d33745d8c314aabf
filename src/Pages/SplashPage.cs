/*
 * Base for component pages that render inside the login layout.
 */
using ABLEWeb.Shared;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages
{
    [Layout(typeof(LoginLayout))]
    public abstract class SplashPage : ComponentBase
    {
    }
}
