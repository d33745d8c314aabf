/*
 * Decides which ABLE3 menu entries to show for the current user's organisation and role. The base
 * class calls FetchFeatureSettingsAsync after loading the profile. This class combines the
 * organisation's enabled features with the directory types that the role can view. It also keeps
 * the title to display for the Safeguarding directory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared;

public partial class ABLE3NavMenuItems : FeatureNavMenuItems
{
        [Inject]
        private IFeatureService FeatureService { get; set; }
        
        /// <summary>
        /// Directory type names mapped to text, as returned for this role; the "Safeguarding"
        /// entry's value becomes the menu title.
        /// </summary>
        private IDictionary<string, string> ViewableDirectoriesTypes;
        
        private bool HasLatestNews;
        private bool HasSafeguardingDirectory;
        private string SafeguardingTitle;

        protected override async Task FetchFeatureSettingsAsync()
        {
            var features = await FeatureService.GetABLE3OrganisationFeaturesAsync(UserProfile.OrganisationCode);

            ViewableDirectoriesTypes = await DirectoryService.GetViewableDirectoriesByRoleIdAsync(
                UserProfile.OrganisationCode, 
                UserProfile.Role.Id,
                ABLEVersion.ABLE3,
                UserProfile.OrganisationCode
            );

            HasLatestNews = features.Contains(ABLE3Feature.News);

            // The Safeguarding entry needs the feature to be enabled and the directory to be
            // viewable by this role; either one alone leaves it hidden.
            HasSafeguardingDirectory = features.Contains(ABLE3Feature.SafeguardingDirectory) && 
                                       ViewableDirectoriesTypes.ContainsKey("Safeguarding");

            // The title is stored whenever the role can view the directory, even if the feature
            // flag is off.
            if (ViewableDirectoriesTypes.ContainsKey("Safeguarding"))
            {
                SafeguardingTitle = ViewableDirectoriesTypes["Safeguarding"];
            }
        }
}
