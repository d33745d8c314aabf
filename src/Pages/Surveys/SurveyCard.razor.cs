/*
 * Shows one survey and registers its title and date elements for text fitting. The element ids are
 * built from the survey's Id, so an Id of 7 gives "7-Title" and "7-Date".
 */
using ABLEWeb.Models;
using ABLEWeb.Shared.Components;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.Surveys;

public partial class SurveyCard : RequiresTextFit
{
    [Parameter]
    [EditorRequired]
    public Survey Survey { get; set; } = null!;

    [Parameter]
    public string? StyleClasses { get; set; }

    private string TitleElementId => $"{Survey.Id}-Title";

    private string DateElementId => $"{Survey.Id}-Date";

    protected override void OnParametersSet()
    {
        if (Survey is null)
        {
            throw new ArgumentNullException(nameof(Survey));
        }

        // OnParametersSet runs on every parameter update, and this check stops the two elements
        // from being added again each time.
        if (!TextFitElements.Any())
        {
            TextFitElements.Add(new()
            {
                Id = TitleElementId
            });
            TextFitElements.Add(new()
            {
                Id = DateElementId
            });
        }
    }
}
