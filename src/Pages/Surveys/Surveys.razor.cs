/*
 * Loads the surveys and a header image for the current organisation, role and ABLE version, on a
 * page that requires the Surveys feature in both ABLE 3 and ABLE 4. Loading runs in two concurrent
 * stages: the version and profile come first, then the surveys and the image, because both fetches
 * need what the first stage returns.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages.Surveys;

public partial class Surveys : FeaturePage
{
    private ABLEVersion ABLEVersion;

    private UserOrganisationListItem? Profile;

    private IEnumerable<Survey>? Results;

    private string? Image;

    [Inject]
    private ILayoutService LayoutService { get; set; } = null!;

    [Inject]
    private ISurveyService SurveyService { get; set; } = null!;

    [Inject]
    private IOrganisationService OrganisationService { get; set; } = null!;

    [Inject]
    private IAuthService AuthService { get; set; } = null!;

    public Surveys()
    {
        RequiredABLE3Features = new List<ABLE3Feature> { ABLE3Feature.Surveys };
        RequiredABLE4Features = new List<ABLE4Feature> { ABLE4Feature.Surveys };
    }

    private async Task InitializeViewAsync()
    {
        Task<ABLEVersion> ableVersionTask = AuthService.GetABLEVersionAsync();
        Task<UserOrganisationListItem> profileTask = OrganisationService.GetCurrentOrganisationAndRoleAsync();
        // Both tasks have finished after this await, so reading Result does not block. A failure
        // in either one surfaces here, before any fetch starts.
        await Task.WhenAll(ableVersionTask, profileTask);
        ABLEVersion = ableVersionTask.Result;
        Profile = profileTask.Result;

        Task fetchSurveysTask = FetchSurveysAsync();
        Task fetchImageTask = FetchImageAsync();
        await Task.WhenAll(fetchSurveysTask, fetchImageTask);
    }

    private async Task FetchSurveysAsync()
    {
        Results = await SurveyService.GetSurveysAsync(Profile!.OrganisationCode, ABLEVersion, Profile!.Role.Name);
    }

    private async Task FetchImageAsync()
    {
        // A failed image lookup leaves Image null so the default image is used, and it does not
        // stop the surveys from loading.
        try
        {
            Image = await LayoutService.GetImageUrlAsync(Profile!.OrganisationCode, "surveys", ABLEVersion);
        }
        catch
        {
            // Do nothing, we will just use default image then.
        }
    }
}
