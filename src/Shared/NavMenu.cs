using ABLEWeb.Common.Enums;
using ABLEWeb.Events;
using ABLEWeb.Models;
using ABLEWeb.Pages;
using ABLEWeb.Services;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace ABLEWeb.Shared
{
    public class NavMenu : ComponentBase, IDisposable
    {
        [Inject]
        NavigationManager Navigation { get; set; }
        [Inject]
        IDirectoryService DirectoryService { get; set; }
        [Inject]
        IFeatureService FeatureService { get; set; }
        [Inject]
        ICourseService CourseService { get; set; }
        [Inject]
        IOrganisationService OrganisationService { get; set; }
        [Inject]
        IAuthService AuthService { get; set; }

        /// <summary>
        /// Stays null until the first render completes. BuildMenuItems reads it with .Value only
        /// when UserRoleActive is true, and that can only happen after FetchProfileDataAsync has
        /// run, which is after this is set.
        /// </summary>
        private ABLEVersion? CurrentABLEVersion;
        private string OrganisationLogoUri;
        private string OrganisationTeachHubUri;
        private string OrganisationCode;
        private string OrganisationName;
        private bool CoursesAvailable;
        private bool DigitalTestsAvailable;
        private bool QuickQuizzesAvailable;
        private IDictionary<string, string> ViewableDirectoriesTypes;
        private Role UserRole;
        private string UserDisplayName;
        /// <summary>
        /// True only once a role with a non-blank name has been loaded; it gates every
        /// role-specific menu item and the role part of the greeting.
        /// </summary>
        private bool UserRoleActive => !string.IsNullOrWhiteSpace(UserRole?.Name);
        /// <summary>
        /// Set by HandleUserProfileChanged and cleared in OnAfterRenderAsync just before reloading,
        /// so each profile change causes one reload.
        /// </summary>
        private bool UserProfileChanged = false;

        /// <summary>
        /// ManuallyCollapsed comes from the toggle button and AutoCollapsed from the current
        /// location; either one being true makes Collapsed true.
        /// </summary>
        private bool ManuallyCollapsed = false;
        private bool AutoCollapsed = false;
        private bool Collapsed => ManuallyCollapsed || AutoCollapsed;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match elements between renders.
        /// The optional greeting block uses 23 to 38, and the menu items use 58 to 112 inside their
        /// own fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "navbar-nav sidebar sidebar-dark accordion " + GetSizeClass());
            builder.AddAttribute(2, "id", "accordionSidebar");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sidebar sticky-top topZero " + GetSizeClass());
            builder.AddAttribute(5, "id", "accordionSidebarContent");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "sidebar-brand d-flex align-items-start justify-content-start");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-md-2");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "navLogoArea bg-white");
            builder.OpenElement(18, "img");
            builder.AddAttribute(19, "class", "ableNavLogo img-profile");
            // If the logo fails to load, the source is swapped to the placeholder image, and the
            // event callback re-renders the image with that source.
            builder.AddAttribute(20, "onerror", EventCallback.Factory.Create(this, () => OrganisationLogoUri = GetOrganisationLogoFallbackUri()));
            builder.AddAttribute(21, "src", OrganisationLogoUri);
            builder.AddAttribute(22, "alt", OrganisationName + " logo");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The greeting column appears only after a display name has been loaded. Before the
            // first fetch, or after a failed one, only the logo is shown.
            if (!string.IsNullOrWhiteSpace(UserDisplayName))
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "col nav-item sidebarUserText " + GetSizeClass());
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "container sidebar-brand-container");
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "row");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "col");
                builder.AddAttribute(31, "style", "margin-left: -1rem;");

                builder.OpenElement(32, "span");
                // For example, "Jo" has 2 characters and renders at 100%.
                builder.AddAttribute(33, "style", GetFontSizeStyleRelativeToCharacterCount(UserDisplayName));
                builder.AddMarkupContent(34, "Hi, ");
                builder.AddContent(35, UserDisplayName);
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(OrganisationName))
                {
                    // For example, role "Teacher" and organisation "Hill School" give "Teacher,
                    // Hill School", which has 20 characters, is not over 20, and so renders at
                    // 100%.
                    string roleAndOrganisation = UserRoleActive ? UserRole.Name + ", " + OrganisationName : OrganisationName;
                    builder.OpenElement(36, "p");
                    builder.AddAttribute(37, "style", GetFontSizeStyleRelativeToCharacterCount(roleAndOrganisation) + "; color: #57585C;");
                    builder.AddContent(38, roleAndOrganisation);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the inner row, the column, the outer row and the brand div, in that order.
            // The sticky content div stays open for the toggle and the menu.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "row mt-4 w-100");
            builder.AddAttribute(42, "id", "sidebarToggleTop");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "col");
            builder.OpenElement(45, "a");
            // The argument is true only when neither flag is set. Clicking while collapsed for
            // either reason expands and clears both flags; clicking while expanded collapses
            // manually.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create(this, () => HandleManualSizeChange(!AutoCollapsed && !ManuallyCollapsed)));
            builder.AddAttribute(47, "class", "btn border-0 w-100 " + (Collapsed ? string.Empty : "text-end"));
            builder.OpenElement(48, "img");
            builder.AddAttribute(49, "class", "menuIcons m-0");
            builder.AddAttribute(50, "src", "/images/menu-icons/nav/" + (Collapsed ? "extend" : "collapse") + ".png");
            builder.AddAttribute(51, "alt", "collapse menu icon");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(52, "<hr class=\"sidebar-divider ms-3 me-3 mt-1\">");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "id", "sidebarItems");
            // Passes Collapsed as a cascading bool to everything rendered by BuildMenuItems, so
            // each item can adapt to the collapsed width.
            builder.OpenComponent<CascadingValue<bool>>(55);
            builder.AddAttribute(56, "Value", Collapsed);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)BuildMenuItems);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenComponent<Copyright>(114);
            builder.AddAttribute(115, "Styling", GetSizeClass());
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Without an active role, for example before data loads or when no profile is returned,
        /// only Account and Log Out are rendered.
        /// </summary>
        private void BuildMenuItems(RenderTreeBuilder builder)
        {
            if (UserRoleActive)
            {
                AddLinkItem(builder, 58, "Home", "home", "home_icon.png", "Home icon");
                if (CoursesAvailable)
                {
                    AddLinkItem(builder, 63, "My Courses", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.Course), "mycourses_icon.png", "my courses icon");
                }
                if (QuickQuizzesAvailable)
                {
                    AddLinkItem(builder, 68, "Quick Quizzes", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.QuickQuiz), "quick_quiz_icon.png", "quick quizzes icon");
                }
                if (DigitalTestsAvailable)
                {
                    AddLinkItem(builder, 73, "Digital Tests", CourseGroupSelection.GetUrl(CourseGroupSelection.ActionType.DigitalTest), "digital_tests_icon.png", "digital tests icon");
                    // Test Results is shown only together with Digital Tests.
                    AddLinkItem(builder, 79, "Test Results", "certificates", "test_results_icon.png", "test results icon");
                }
                // UserRole is non-null here because UserRoleActive has already been checked.
                if (!string.IsNullOrWhiteSpace(UserRole.RssFeedName))
                {
                    AddLinkItem(builder, 84, "Online Safety News", "onlinesafetynews", "online_safety_news_icon.png", "online safety news icon");
                }
                // The title of the resources page depends on the current version.
                AddLinkItem(builder, 89, Pages.Resources.Resources.GetPageName(CurrentABLEVersion.Value), "resources", "school_resources_icon.png", "resources icon");

                // Version-specific items are added only for ABLE3 and ABLE4; any other value adds
                // none.
                switch (CurrentABLEVersion)
                {
                    case ABLEVersion.ABLE3:
                        builder.OpenComponent<ABLE3NavMenuItems>(94);
                        builder.CloseComponent();
                        break;
                    case ABLEVersion.ABLE4:
                        builder.OpenComponent<ABLE4NavMenuItems>(95);
                        builder.CloseComponent();
                        break;
                }

                // This URL is non-blank only when FetchProfileDataAsync found a parent URL and the
                // feature check passed for this role.
                if (!string.IsNullOrWhiteSpace(OrganisationTeachHubUri))
                {
                    builder.OpenComponent<NavMenuLinkItem>(96);
                    builder.AddAttribute(97, "Title", "Teach Hub");
                    builder.AddAttribute(98, "Link", OrganisationTeachHubUri);
                    builder.AddAttribute(99, "Image", "teachhub_icon.png");
                    builder.AddAttribute(100, "AltText", "teach hub icon");
                    builder.AddAttribute(101, "TargetBlank", true);
                    builder.CloseComponent();
                }
            }

            // Account and Log Out are rendered for every user, whether or not a role is active.
            AddLinkItem(builder, 102, "Account", "account", "account_icon.png", "account icon");

            builder.OpenComponent<NavMenuActionItem>(108);
            builder.AddAttribute(109, "Title", "Log Out");
            builder.AddAttribute(110, "Action", EventCallback.Factory.Create(this, LogOutAsync));
            builder.AddAttribute(111, "Image", "log_out_icon.png");
            builder.AddAttribute(112, "AltText", "logout icon");
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses five consecutive sequence numbers starting at sequence. Callers must leave at least
        /// five between their starting values (58, 63, 68 and so on) so that no numbers collide.
        /// </summary>
        private static void AddLinkItem(RenderTreeBuilder builder, int sequence, string title, string link, string image, string altText)
        {
            builder.OpenComponent<NavMenuLinkItem>(sequence);
            builder.AddAttribute(sequence + 1, "Title", title);
            builder.AddAttribute(sequence + 2, "Link", link);
            builder.AddAttribute(sequence + 3, "Image", image);
            builder.AddAttribute(sequence + 4, "AltText", altText);
            builder.CloseComponent();
        }

        /// <summary>
        /// Both handlers are removed in Dispose. Without that, the event sources would keep calling
        /// into this component after it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            UserEvent.UserProfileChanged += HandleUserProfileChanged;
            Navigation.LocationChanged += HandleLocationChanged;
        }

        public void Dispose()
        {
            UserEvent.UserProfileChanged -= HandleUserProfileChanged;
            Navigation.LocationChanged -= HandleLocationChanged;
        }

        /// <summary>
        /// On the first render the version is read before anything else, because both fetch methods
        /// pass CurrentABLEVersion.Value to the services. On later renders, only a set
        /// UserProfileChanged flag repeats the fetch.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                CurrentABLEVersion = await AuthService.GetABLEVersionAsync();
            }
            if (firstRender || UserProfileChanged)
            {
                UserProfileChanged = false;
                await FetchProfileDataAsync();
                await FetchTestsDataAsync();
                // Re-renders with the loaded data. The OnAfterRenderAsync call that follows has
                // firstRender false and the flag cleared, so it does not fetch again.
                StateHasChanged();
            }
        }

        private async Task FetchProfileDataAsync()
        {
            var parentOrganisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            var userProfile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
            // Without a profile, the parent organisation code stands in for the user's
            // organisation and the role stays null.
            OrganisationCode = userProfile == null ? parentOrganisationCode : userProfile.OrganisationCode;
            UserRole = userProfile == null ? null : userProfile.Role;

            // Every request is started before the single await, so they run concurrently.
            List<Task> getTasks = new List<Task>();
            Task<Organisation> getUserOrganisation = OrganisationService.GetOrganisationAsync(OrganisationCode, CurrentABLEVersion.Value);
            getTasks.Add(getUserOrganisation);
            // Without a profile, the parent lookup reuses the same task. The logo and Teach Hub
            // URL are then read from the organisation loaded by the parent code.
            Task<Organisation> getUserParentOrganisation = getUserOrganisation;
            Task<IDictionary<string, string>> getViewableDirectoriesTypes = null;
            if (userProfile != null)
            {
                getViewableDirectoriesTypes = DirectoryService.GetViewableDirectoriesByRoleIdAsync(OrganisationCode, userProfile.Role.Id, CurrentABLEVersion.Value, parentOrganisationCode);
                getTasks.Add(getViewableDirectoriesTypes);
                getUserParentOrganisation = OrganisationService.GetOrganisationAsync(parentOrganisationCode, CurrentABLEVersion.Value);
                getTasks.Add(getUserParentOrganisation);
            }
            Task<string> getUserDisplayName = AuthService.GetClaimAsync<string>(x => x.Name);
            getTasks.Add(getUserDisplayName);
            try
            {
                // If any task fails, the catch below skips every assignment that follows and clears
                // the organisation fields, so no earlier organisation's values stay.
                await Task.WhenAll(getTasks);

                if(getViewableDirectoriesTypes != null)
                {
                    ViewableDirectoriesTypes = getViewableDirectoriesTypes.Result;
                }
                OrganisationName = getUserOrganisation.Result?.Name;
                // The logo comes from the parent organisation; a blank image URL falls back to the
                // placeholder.
                OrganisationLogoUri = string.IsNullOrWhiteSpace(getUserParentOrganisation.Result.WebAppImageUrl) ? GetOrganisationLogoFallbackUri() : getUserParentOrganisation.Result.WebAppImageUrl;

                OrganisationTeachHubUri = string.Empty;
                // Without a profile there is no role to check, so no Teach Hub is offered.
                var orgHasTeachHub = userProfile != null && !string.IsNullOrWhiteSpace(getUserParentOrganisation.Result.TeachHubUrl);
                if (orgHasTeachHub) // First check the parent organisation has a set TeachHub url.
                {
                    // The feature check uses the user's own organisation code and role id, while
                    // the URL itself comes from the parent.
                    orgHasTeachHub = await FeatureService.HasTeachHubAsync(CurrentABLEVersion.Value, getUserOrganisation.Result.Code, userProfile.Role.Id);
                }
                if (orgHasTeachHub)
                {
                    OrganisationTeachHubUri = getUserParentOrganisation.Result.TeachHubUrl;
                }

                // A null name claim leaves UserDisplayName null, which hides the whole greeting
                // block.
                UserDisplayName = getUserDisplayName.Result == null ? null : User.GetFirstName(getUserDisplayName.Result);
            }
            catch
            {
                // Ignore, and use the default UI state.
                OrganisationName = OrganisationLogoUri = OrganisationTeachHubUri = null;
            }
        }

        /// <summary>
        /// Reads OrganisationCode and UserRole as set by FetchProfileDataAsync, so it must run
        /// after that method.
        /// </summary>
        private async Task FetchTestsDataAsync()
        {
            try
            {
                var courses = await CourseService.GetCoursesAsync(OrganisationCode, CurrentABLEVersion.Value);
                // If UserRole is null, this throws and lands in the catch, which clears every
                // availability flag.
                CoursesAvailable = courses.Any(x => x.HasContentAvailable(UserRole.Name));
                // Tests and quizzes are checked only when some course has content.
                DigitalTestsAvailable = CoursesAvailable && courses.Any(x => x.HasTestsAvailable(CourseTestType.Digital, UserRole.Name));
                QuickQuizzesAvailable = CoursesAvailable && courses.Any(x => x.HasTestsAvailable(CourseTestType.Confidence, UserRole.Name));
            }
            catch
            {
                // Ignore, and use the default UI state.
                CoursesAvailable = DigitalTestsAvailable = QuickQuizzesAvailable = false;
            }

        }

        /// <summary>
        /// Used both when the parent organisation has no image URL and when the image fails to load
        /// in the browser.
        /// </summary>
        private string GetOrganisationLogoFallbackUri() => "/images/profile_placeholder.png";

        // Font size is relative to the number of characters. The fonts are set to a maximum of 100% otherwise they will become
        // larger than the parent elements which are using more appropriately sized relative font sizes.
        private string GetFontSizeStyleRelativeToCharacterCount(string text)
        {
            // For example, 31 characters give 75%, 25 give 80%, and 20 give 100%.
            int fontSizeRelativeToParent = text.Length > 30 ? 75 : text.Length > 20 ? 80 : 100;
            return $"font-size: {fontSizeRelativeToParent}%";
        }

        private string GetSizeClass() => Collapsed ? "sidebar-collapsed" : string.Empty;

        private async Task LogOutAsync()
        {
            await AuthService.LogOutAsync();
            // After logging out, navigates to the app's base address.
            Navigation.NavigateTo(string.Empty);
        }

        private void HandleLocationChanged(object sender, LocationChangedEventArgs e)
        {
            // The patterns are unanchored, so they match anywhere in the full URI. For example,
            // ".../courses/a/b/content" and ".../stories/x?c=1" both auto-collapse.
            if (Regex.IsMatch(e.Location, @"courses\/.+\/.+\/content") || Regex.IsMatch(e.Location, @"stories\/.+\?c=.+"))
            {
                // auto collapse within a course or story content, that has menu items that would otherwise hide them if the above regex was not checked. 
                AutoCollapsed = true;
            }
            else
            {
                // set back to default rules as we are no longer viewing a page within the dependent auto collapse regex. 
                AutoCollapsed = false;
            }
            // Location changes do not come through a component event callback, so a re-render must
            // be requested explicitly.
            StateHasChanged();
        }

        private void HandleUserProfileChanged(object sender, EventArgs e)
        {
            // Any user profile changes should be done through the login structure. This means the authentication header change would also re-render the menu.
            UserProfileChanged = true;
            // The render requested here is what runs OnAfterRenderAsync with the flag set, which
            // triggers the reload.
            StateHasChanged();
        }

        private void HandleManualSizeChange(bool collapse)
        {
            // Called through an event callback, which re-renders afterwards, so no explicit
            // StateHasChanged is needed.
            ManuallyCollapsed = collapse;
            AutoCollapsed = false; // always reset, when toggling config settings, so prevent duplication for a page that uses this component.
        }
    }
}
