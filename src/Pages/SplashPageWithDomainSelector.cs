/*
 * Provides an abstract base for splash pages that ask the user to choose a domain, meaning a
 * parent organisation, bound to a view model of type T through an EditContext. OnInitializedAsync
 * first builds the organisation list from the domain configuration, then preselects a code on the
 * view model. SelectDomainAsync records the user's choice as a preset. When more than one
 * organisation is listed, a later load reads that preset back.
 */
using ABLEWeb.Common.Models;
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using IneqeComponentLibrary.Loader;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Pages;

public abstract class SplashPageWithDomainSelector<T> : SplashPage
    where T : IDomainDependant
{
    public const string DomainParentOrganisationCodePresetName = "domainCode";

    [Inject]
    protected IPresetService PresetService { get; private set; }

    [Inject]
    protected IOrganisationService OrganisationService { get; private set; }

    [Inject]
    protected IModalHelperService ModalHelperService { get; private set; }

    [Inject]
    protected IAzureFunctionsService AzureFunctionsService { get; private set; }

    [Inject]
    protected IneqeLoaderService LoaderService { get; private set; }

    private T _viewModel;
    /// <summary>
    /// The setter rebuilds EditContext, so the form always edits the current view model instance.
    /// </summary>
    protected T ViewModel
    {
        get => _viewModel;
        private set
        {
            _viewModel = value;
            EditContext = new EditContext(value);
        }
    }
    protected EditContext EditContext { get; private set; }

    /// <summary>
    /// True only when the organisation fetch finished without an HttpResponseException.
    /// </summary>
    protected bool LoadSuccess { get; set; }

    protected IReadOnlyList<OrganisationSearchItem> Organisations { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            await FetchParentOrganisationsAsync();

            LoadSuccess = true;
        }
        catch (HttpResponseException)
        {
            ModalHelperService.ShowActionResult(false, "Failed to load page. Please refresh to try again.");
        }

        // Runs even after a failed fetch, so a view model still exists for the page.
        await SetPreSelectedOrganisationAsync();
    }

    private async Task SetPreSelectedOrganisationAsync()
    {
        // Keeps an existing view model and creates one only when none is set.
        ViewModel ??= CreateViewModelInstance();

        // With no organisations the code is cleared, and with one that organisation is chosen.
        // With several, the stored preset is used only if it matches a listed code ignoring case;
        // otherwise the current value is kept.
        if (Organisations.IsNullOrEmpty())
        {
            ViewModel.ParentOrganisationCode = string.Empty;
        }
        else if (Organisations.Count == 1)
        {
            ViewModel.ParentOrganisationCode = Organisations.First().Code;
        }
        else // ... more than one organisation is available
        {
            string domainPreset = await PresetService.GetDomainPresetAsync();

            if (!string.IsNullOrWhiteSpace(domainPreset) && Organisations.Any(x => x.Code.Equals(domainPreset, StringComparison.OrdinalIgnoreCase)))
            {
                ViewModel.ParentOrganisationCode = domainPreset;
            }
        }
    }

    private async Task FetchParentOrganisationsAsync()
    {
        DomainConfigurationProfile config = await AzureFunctionsService.GetDomainConfigurationAsync();

        // With no version configured, organisations are fetched for every ABLEVersion value.
        ABLEVersion[] versions = config.OrganisationDropdowns?.ABLEVersion == null
            ? Enum.GetValues<ABLEVersion>() // ... if no version is specified, fetch for all
            : new[] { config.OrganisationDropdowns.ABLEVersion.Value };

        // Fetch the organisations (per version) for all ABLE versions concurrently
        var tasks = new Dictionary<ABLEVersion, Task<IEnumerable<OrganisationIdentifiers>>>();
        foreach (ABLEVersion version in versions)
        {
            Task<IEnumerable<OrganisationIdentifiers>> task = OrganisationService
                .GetParentOrganisationIdentifiersAsync(version);

            tasks.Add(version, task);
        }
        // Awaiting all tasks first means the Result reads below don't block. A failed fetch throws
        // here instead.
        await Task.WhenAll(tasks.Values);

        var list = new List<OrganisationSearchItem>();
        foreach (KeyValuePair<ABLEVersion, Task<IEnumerable<OrganisationIdentifiers>>> kvp in tasks)
        {
            IEnumerable<OrganisationIdentifiers> response = kvp.Value.Result;

            // Private keeps non-public organisations and Public keeps public ones. Any other
            // option throws.
            if (config.OrganisationDropdowns?.ClientType != null)
            {
                // Filter results based on client type, if specified
                response = config.OrganisationDropdowns.ClientType.Value switch
                {
                    OrganisationDropdownsConfiguration.ClientTypeOption.Private => response.Where(x => !x.IsPublic),
                    OrganisationDropdownsConfiguration.ClientTypeOption.Public => response.Where(x => x.IsPublic),
                    _ => throw new InvalidOperationException($"{nameof(OrganisationDropdownsConfiguration.ClientTypeOption)} value \"{config.OrganisationDropdowns.ClientType.Value}\" is not supported.")
                };
            }
            
            // Each item is tagged with the version it was fetched for, so results from different
            // versions stay separate entries.
            var models = response
                .Select(x => new OrganisationSearchItem(x, kvp.Key));
            list.AddRange(models);
        }

        // Filter all organisations if one is specified
        Organisations = !string.IsNullOrWhiteSpace(config.OrganisationDropdowns?.Organisation)
            ? list.Where(x => x.Code == config.OrganisationDropdowns.Organisation).ToList()
            : list.AsReadOnly();
    }

    /// <summary>
    /// The preset is saved so a later visit can preselect this domain when several are listed.
    /// </summary>
    protected async Task SelectDomainAsync(string domain)
    {
        ViewModel.ParentOrganisationCode = domain;

        await PresetService.SetDomainPresetAsync(ViewModel.ParentOrganisationCode);
    }

    /// <summary>
    /// The default needs T to have a public parameterless constructor. Subclasses override this
    /// method when T can't be built that way.
    /// </summary>
    protected virtual T CreateViewModelInstance() => Activator.CreateInstance<T>();
}
