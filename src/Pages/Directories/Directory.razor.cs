using System.Reflection;
using ABLEWeb.Common.Enums;
using ABLEWeb.Helpers;
using ABLEWeb.Models;
using ABLEWeb.Services;
using ABLEWeb.Shared;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.Directories;

/// <summary>
/// One directory's entries as tiles in the directory's own styling (title, colours, icon, order and
/// filter); a tile opens the entry's details.
/// </summary>
[Route("/directories/{DirectoryType}")]
public class Directory : ComponentBase
{
    [Inject] private IDirectoryService DirectoryService { get; set; }

    [Inject] private IAuthService AuthService { get; set; }

    [Inject] private IOrganisationService OrganisationService { get; set; }

    [Inject] private IModalService ModalService { get; set; }

    [Inject] private IModalHelperService ModalHelperService { get; set; }

    /// <summary>
    /// The directory type as written in the link, e.g. "Safeguarding"; any case.
    /// </summary>
    [Parameter] public string DirectoryType { get; set; }

    private Enums.DirectoryType ParsedDirectoryType;

    private IEnumerable<DirectoryItem> Items;

    private DirectoryStyling Styling;

    private string Filter;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        // A new directory type gives a new template, so its setup runs again for that type.
        builder.SetKey(DirectoryType);
        builder.AddAttribute(1, "Heading", Styling?.Title);
        builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildDirectory);
        builder.CloseComponent();
    }

    private void BuildDirectory(RenderTreeBuilder builder)
    {
        // The filter box shows only when the styling names a field to filter by.
        if (!string.IsNullOrWhiteSpace(Styling?.FilterBy))
        {
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "class", "form-control mb-4");
            builder.AddAttribute(6, "placeholder", Styling.FilterPlaceholder);
            builder.AddAttribute(7, "value", Filter);
            builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, x => Filter = x.Value?.ToString()));
            builder.CloseElement();
        }

        IList<DirectoryItem> items = GetVisibleItems().ToList();

        if (!items.Any())
        {
            builder.AddMarkupContent(9, "<h5>No entries could be found.</h5>");
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "row");

        foreach (DirectoryItem item in items)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-md-6 col-xl-3 mb-4 d-flex flex-column");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card flex-grow-1 interactive");
            builder.AddAttribute(16, "style", $"background-color: {Styling?.BackgroundColor}; color: {Styling?.TextColor}");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowItem(item)));
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "card-body text-center");

            if (!string.IsNullOrWhiteSpace(Styling?.IconImage))
            {
                builder.OpenElement(20, "img");
                builder.AddAttribute(21, "class", "mb-3 w-25");
                builder.AddAttribute(22, "src", Styling.IconImage);
                builder.AddAttribute(23, "alt", item.Name + " icon");
                builder.CloseElement();
            }

            builder.OpenElement(24, "h5");
            builder.AddContent(25, item.Name);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(item.Role))
            {
                builder.OpenElement(26, "p");
                builder.AddContent(27, item.Role);
                builder.CloseElement();
            }

            // Closes the card body, the card and the column.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Entries and styling come for the current organisation (under the domain's parent) and the
    /// role's name.
    /// </summary>
    private async Task InitializeViewAsync()
    {
        Filter = null;
        ParsedDirectoryType = EnumHelper.ParseCaseInsensitive<Enums.DirectoryType>(DirectoryType);

        UserOrganisationListItem profile = await OrganisationService.GetCurrentOrganisationAndRoleAsync();
        string parentOrganisationCode = await AuthService.GetClaimAsync<string>(x => x.DomainParentOrganisationCode);
        ABLEVersion ableVersion = await AuthService.GetABLEVersionAsync();

        Task<IEnumerable<DirectoryItem>> itemsTask = DirectoryService.GetDirectoryAsync(profile.OrganisationCode, ParsedDirectoryType, profile.Role.Name, ableVersion, parentOrganisationCode);
        Task<DirectoryStyling> stylingTask = DirectoryService.GetDirectoryStylingAsync(profile.OrganisationCode, ParsedDirectoryType, profile.Role.Name, ableVersion, parentOrganisationCode);
        await Task.WhenAll(itemsTask, stylingTask);

        Items = itemsTask.Result;
        Styling = stylingTask.Result;
    }

    /// <summary>
    /// OrderBy and FilterBy name a property of the entries, e.g. "Name" or "Department", in any
    /// case; a blank one leaves the entries as they are.
    /// </summary>
    private IEnumerable<DirectoryItem> GetVisibleItems()
    {
        IEnumerable<DirectoryItem> items = Items ?? Enumerable.Empty<DirectoryItem>();

        if (!string.IsNullOrWhiteSpace(Filter))
        {
            items = items.Where(x => GetPropertyText(x, Styling.FilterBy).Contains(Filter, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.IsNullOrWhiteSpace(Styling?.OrderBy))
        {
            items = items.OrderBy(x => GetPropertyText(x, Styling.OrderBy), StringComparer.OrdinalIgnoreCase);
        }

        return items;
    }

    /// <summary>
    /// An unknown property name gives an empty text.
    /// </summary>
    private static string GetPropertyText(DirectoryItem item, string propertyName) =>
        typeof(DirectoryItem).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(item)?.ToString() ?? string.Empty;

    private void ShowItem(DirectoryItem item)
    {
        ModalParameters parameters = new();
        parameters.Add("Item", item);
        parameters.Add("DirectoryType", ParsedDirectoryType);
        ModalService.Show<DirectoryItemModal>(item.Name, parameters, ModalHelperService.GetDefaultOptions());
    }
}
