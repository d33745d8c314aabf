/*
 * Builds the resource cards for the user's current organisation. InitializeViewAsync loads the
 * version, the parent organisation code and the profile in parallel, then the organisation, the
 * parent organisation and the viewable directories, and finally calls SetResourcesAsync.
 * SetResourcesAsync and its helpers read these shared fields, so they need that loading to finish
 * first.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages.Resources
{
    public partial class Resources : ComponentBase
    {
        [Inject]
        private IDirectoryService DirectoryService { get; set; }

        [Inject]
        private IFeatureService FeatureService { get; set; }

        [Inject]
        private IAuthService AuthService { get; set; }

        [Inject]
        private IOrganisationService OrganisationService { get; set; }

        private ABLEVersion ABLEVersion;

        private Organisation ParentOrganisation;

        private Organisation Organisation;

        private IDictionary<string, string> Directories;

        private UserOrganisationListItem Profile;

        private IList<Resource> Items;     

        /// <summary>
        /// The organisation is fetched with the profile's code; when it equals the parent code
        /// claim, the same object is reused as the parent instead of being fetched twice.
        /// Directories are then requested for the profile's role.
        /// </summary>
        private async Task InitializeViewAsync()
        {
            var ableVersionTask = AuthService.GetABLEVersionAsync();
            var parentOrganisationCodeTask = AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
            var profileTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();
            // The three lookups don't depend on each other, so they run concurrently; reading
            // .Result afterwards doesn't block, because WhenAll has already completed.
            await Task.WhenAll(
                ableVersionTask, 
                parentOrganisationCodeTask,
                profileTask);

            // Assign the version and profile.
            ABLEVersion = ableVersionTask.Result;
            Profile = profileTask.Result;

            // Get the organisation.
            Organisation = await OrganisationService.GetOrganisationAsync
                (profileTask.Result.OrganisationCode, ABLEVersion);  

            // Get the parent organisation.
            ParentOrganisation = Organisation.Code == parentOrganisationCodeTask.Result ?
                Organisation :
                await OrganisationService.GetOrganisationAsync
                    (parentOrganisationCodeTask.Result, ABLEVersion);

            // Assign the directories.
            Directories = await DirectoryService.GetViewableDirectoriesByRoleIdAsync
                (Organisation.Code, profileTask.Result.Role.Id, ABLEVersion, ParentOrganisation.Code);

            // Assign the resources.
            await SetResourcesAsync();
        }

        private async Task SetResourcesAsync()
        {
            // Items is replaced rather than cleared, so each call starts empty. Version-specific
            // cards come first, then the default links in a fixed order.
            Items = new List<Resource>();

            // Any version other than ABLE3 or ABLE4 adds no feature-based cards, only the default
            // links.
            switch (ABLEVersion)
            {
                case ABLEVersion.ABLE3: await SetABLE3ResourcesAsync(); break;
                case ABLEVersion.ABLE4: await SetABLE4ResourcesAsync(); break;
            }

            // Set the default features.
            if (!string.IsNullOrWhiteSpace(Organisation.WebsiteUrl))
            {
                Items.Add(new Resource("Website", Organisation.WebsiteUrl, image: "website.png"));
            }

            if (!string.IsNullOrWhiteSpace(Organisation.PoliciesUrl))
            {
                Items.Add(new Resource("Policies", Organisation.PoliciesUrl, image: "policies.png"));
            }

            if (!string.IsNullOrWhiteSpace(Organisation.CalendarUrl))
            {
                Items.Add(new Resource("Calendar", Organisation.CalendarUrl, image: "calendar.png"));
            }

            // Teach Hub needs both a URL on the parent organisation and the feature enabled for
            // this organisation and role. The URL is checked first, so the service call is skipped
            // when it is blank.
            if (!string.IsNullOrWhiteSpace(ParentOrganisation.TeachHubUrl) && 
                await FeatureService.HasTeachHubAsync(ABLEVersion, Organisation.Code, Profile.Role.Id))
            {
                var teachHub = new Resource("Teach Hub", ParentOrganisation.TeachHubUrl, image: "website.png");
                Items.Add(teachHub);
            }
        }

        private async Task SetABLE3ResourcesAsync()
        {
            // Get the organisation's features.
            var features = await FeatureService.GetABLE3OrganisationFeaturesAsync(Organisation.Code);

            // A contact directory card appears only when the feature is on and the role can view a
            // Contact directory; the card's title is the dictionary value for that key.
            if (features.Contains(ABLE3Feature.ContactDirectory) && Directories.ContainsKey(nameof(DirectoryType.Contact)))
            AddDirectoryResource(Directories[nameof(DirectoryType.Contact)]);

            if (features.Contains(ABLE3Feature.Surveys))
                AddSurveysResource();
        }

        /// <summary>
        /// Follows the ABLE3 path, but checks ABLE4 feature values.
        /// </summary>
        private async Task SetABLE4ResourcesAsync()
        {
            // Get the organisation's features.
            var features = await FeatureService.GetABLE4OrganisationFeaturesAsync(Organisation.Code);

            if (features.Contains(ABLE4Feature.ContactDirectory) && Directories.ContainsKey(nameof(DirectoryType.Contact)))
                AddDirectoryResource(Directories[nameof(DirectoryType.Contact)]);

            if (features.Contains(ABLE4Feature.Surveys))
                AddSurveysResource();
        }

        /// <summary>
        /// ABLE4 gives "School Resources"; any other version gives "Resources".
        /// </summary>
        public static string GetPageName(ABLEVersion ableVersion) => ableVersion switch
        {
            ABLEVersion.ABLE4 => "School Resources",
            _ => "Resources"
        };

        private void AddDirectoryResource(string directoryName = "")
        {
            // The link always targets the Contact directory route whatever the title; a blank
            // directoryName makes the Resource constructor throw.
            var resource = new Resource(directoryName, $"/directories/{DirectoryType.Contact}",
                image: "directory.png");
            Items.Add(resource);
        }

        private void AddSurveysResource()
        {
            var surveys = new Resource("Surveys", "/surveys",
                image: "surveys.png");
            Items.Add(surveys);
        }
    }
}
