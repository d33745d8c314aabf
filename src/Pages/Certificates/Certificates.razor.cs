/*
 * Loads the current user's digital test results for their organisation and role, then shows them
 * in an order the user picks. InitializeViewAsync must run first: it sets Profile, which
 * FetchResultsAsync reads, and then Results, which SortResults orders into FilteredResults. A sort
 * change from the page is parsed by name and applied to the same Results without fetching again.
 */
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using MShortt.NET.Helpers.Extensions;
using System;

namespace ABLEWeb.Pages.Certificates;

public partial class Certificates : ComponentBase
{
    [Inject]
    private ICourseService CourseService { get; set; } = null!;

    [Inject]
    private IOrganisationService OrganisationService { get; set; } = null!;

    private IEnumerable<DigitalTestResult>? Results;

    private IEnumerable<DigitalTestResult>? FilteredResults;

    private SortOption CurrentSort;

    private UserOrganisationListItem? Profile;

    private async Task InitializeViewAsync()
    {
        Profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();

        // We need to fetch AFTER we have received the profile.
        await FetchResultsAsync();

        // Sort by Recent by default.
        SortResults(SortOption.Recent);
    }

    private async Task FetchResultsAsync()
    {
        // The organisation code and the role name both come from Profile, so this throws if it is
        // called before Profile is set.
        Results = await CourseService.GetDigitalTestResultsAsync(Profile!.OrganisationCode, Profile!.Role.Name);
    }

    private void HandleSortChanged(ChangeEventArgs eventArgs)
    {
        // Enum.Parse matches the option's name case-sensitively, so "Score" works and an unknown
        // name throws ArgumentException.
        SortOption sort = Enum.Parse<SortOption>(eventArgs.Value!.ToString()!);
        SortResults(sort);
    }

    /// <summary>
    /// FilteredResults holds a deferred LINQ query over Results, not a sorted copy, so it is
    /// re-evaluated each time the page enumerates it.
    /// </summary>
    private void SortResults(in SortOption sort)
    {
        CurrentSort = sort;

        switch (CurrentSort)
        {
            case SortOption.Recent:
                {
                    FilteredResults = Results!.OrderByDescending(x => x.SubmitTime);
                    break;
                }
            case SortOption.Certified:
                {
                    // Sorting a bool in descending order puts results with IsCpd true first, and
                    // ties keep their fetched order.
                    FilteredResults = Results!.OrderByDescending(x => x.IsCpd);
                    break;
                }
            case SortOption.Course:
                {
                    // Ordinal ignore-case.
                    FilteredResults = Results!.OrderBy(x => x.CourseName, StringComparer.OrdinalIgnoreCase);
                    break;
                }
            case SortOption.Score:
                {
                    FilteredResults = Results!.OrderByDescending(x => x.Score);
                    break;
                }
            default:
                {
                    throw new InvalidOperationException($"The {nameof(SortOption)} \"{sort}\" is currently not supported.");
                }
        }
    }

    private string GetUserFriendlySortName(SortOption sort) => sort.ToString();

    private enum SortOption
    {
        Recent,
        Certified,
        Course,
        Score
    }
}
