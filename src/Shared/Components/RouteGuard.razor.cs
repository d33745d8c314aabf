/*
 * Wraps the router's RouteView and decides, each time the routed page type changes, whether to
 * redirect before anything is shown. OnParametersSetAsync records the page type and sets
 * Assessing, so ShouldRender and BuildRenderTree output nothing. It then awaits
 * GetRedirectLocationAsync, which checks the auth and organisation services. A non-null result is
 * navigated to, replacing the history entry, and Assessing stays true. A null result clears
 * Assessing so the page renders inside MainLayout.
 */
using ABLEWeb.Extensions;
using ABLEWeb.Pages;
using ABLEWeb.Pages.Account;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.WebUtilities;

namespace ABLEWeb.Shared.Components
{
	public class RouteGuard : ComponentBase
	{
		[Inject] private NavigationManager NavigationManager { get; set; }
		[Inject] private IOrganisationService OrganisationService { get; set; }
		[Inject] private IAuthService AuthService { get; set; }

		[Parameter, EditorRequired]
		public RouteData RouteData { get; set; }

		/// <summary>
		/// Holds the last assessed page type, so the checks run again only when the page type
		/// itself changes.
		/// </summary>
		private Type PreviousPageType;
		private bool Assessing;


		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			if (!Assessing)
			{
				builder.OpenComponent<RouteView>(0);
				builder.AddAttribute(1, "RouteData", RouteData);
				builder.AddAttribute(2, "DefaultLayout", typeof(MainLayout));
				builder.CloseComponent();
			}
		}

		protected override async Task OnParametersSetAsync()
		{
			if (RouteData is null)
			{
				throw new ArgumentNullException(nameof(RouteData));
			}
			// Here we ensure that we only process redirection logic once per page.
			// Even if something caused the Router's internal RouteData to change 
			// (which happens occasionally), we don't want it to run repeatedly and 
			// keep changing the result.
			if (PreviousPageType is null || RouteData.PageType != PreviousPageType)
			{
				PreviousPageType = RouteData.PageType;
				Assessing = true;
				string redirectLocation = await GetRedirectLocationAsync();
				if (redirectLocation != null)
				{
					// Replacing the history entry keeps Back from returning to the page that was
					// redirected away from.
					NavigationManager.NavigateTo(redirectLocation, forceLoad: false, replace: true);
					return;
				}
				Assessing = false;
			}
		}

		protected override bool ShouldRender() => !Assessing;

		private async Task<string> GetRedirectLocationAsync()
		{
			bool loggedIn = await AuthService.LoggedInAsync();
			if (loggedIn)
			{
				bool orgRoleActive = await OrganisationService.OrganisationAndRoleActiveAsync();
				// The Account page is exempt so that redirecting there cannot loop.
				if (!orgRoleActive && (RouteData.PageType != typeof(Account)))
				{
					return "account";
				}
			}
			bool goingToSplashPage = RouteData.PageType.IsSubclassOf(typeof(SplashPage));
			if (goingToSplashPage && loggedIn)
			{
				return "home";
			}
			else if (!goingToSplashPage && !loggedIn)
			{
				// An empty relative URI resolves to the app's base address, so a logged-out user
				// on any non-splash page goes to the root.
				return string.Empty;
			}
			// Null means stay on the page: a logged-in user on a non-splash page, or a logged-out
			// user on a splash page.
			return null;
		}
	}
}
