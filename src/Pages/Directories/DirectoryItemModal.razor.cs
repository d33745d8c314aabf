/*
 * Renders the detail view of one directory entry as modal content, built directly with a
 * RenderTreeBuilder. A heading row holds an optional image, the name and an optional role.
 * Labelled rows for organisation, department and topic follow, then an optional description and a
 * column of DirectoryItemModalContactDetails cards. The primary email and website cards get click
 * callbacks that go through the injected JS helper service. Extra values taken from Item.Extras by
 * key substring are appended after the primary email, phone and website. OnParametersSet rejects a
 * null Item.
 */
using ABLEWeb.Enums;
using ABLEWeb.Models;
using ABLEWeb.Modals;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Extensions;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages.Directories;

public class DirectoryItemModal : Modal
{
    [Inject] private IJSHelperService JsHelperService { get; set; }

    [Parameter]
    [EditorRequired]
    public DirectoryItem Item { get; set; }

    [Parameter]
    public DirectoryType DirectoryType { get; set; }

    /// <summary>
    /// Sequence numbers belong to source positions, not to emitted elements: each loop body reuses
    /// the same numbers on every pass, which Blazor's diffing expects. A newly added element
    /// therefore needs its own unused number, and existing numbers should stay as they are.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "directory-modal-heading");
        builder.AddAttribute(2, "class", "row");

        // The image column is emitted only when Image has non-whitespace text. Without it, the
        // flexible "col" name column takes the whole heading row.
        if (!string.IsNullOrWhiteSpace(Item.Image))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-3");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "id", "directory-modal-image-container");
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "id", "directory-modal-image");
            builder.AddAttribute(9, "src", Item.Image);
            // For an item named "Library" this gives the alt text "Library directory image".
            builder.AddAttribute(10, "alt", Item.Name + " directory image");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col align-content-center");
        builder.OpenElement(13, "h5");
        builder.AddAttribute(14, "class", "text-main");
        builder.AddContent(15, Item.Name);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Item.Role))
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "text-main");
            builder.AddContent(18, Item.Role);
            builder.CloseElement();
        }

        // The first call closes the name column and the second closes the heading row opened at
        // the top, so the fields below sit outside that row.
        builder.CloseElement();
        builder.CloseElement();

        // Each labelled field is skipped when its value is null, empty or whitespace, so a sparse
        // item shows only the rows it has.
        if (!string.IsNullOrWhiteSpace(Item.Office))
        {
            builder.OpenComponent<DirectoryItemModalField>(19);
            builder.AddAttribute(20, "Label", "Organisation");
            builder.AddAttribute(21, "Value", Item.Office);
            builder.CloseComponent();
        }

        if (!string.IsNullOrWhiteSpace(Item.Department))
        {
            builder.OpenComponent<DirectoryItemModalField>(22);
            builder.AddAttribute(23, "Label", "Department");
            builder.AddAttribute(24, "Value", Item.Department);
            builder.CloseComponent();
        }

        if (!string.IsNullOrWhiteSpace(Item.Topic))
        {
            builder.OpenComponent<DirectoryItemModalField>(25);
            builder.AddAttribute(26, "Label", "Topic");
            builder.AddAttribute(27, "Value", Item.Topic);
            builder.CloseComponent();
        }

        // This rule is always drawn. A second one follows only when a description exists, so the
        // description sits between two rules.
        builder.AddMarkupContent(28, "<hr>");

        if (!string.IsNullOrWhiteSpace(Item.Description))
        {
            builder.OpenElement(29, "p");
            builder.AddContent(30, Item.Description);
            builder.CloseElement();
            builder.AddMarkupContent(31, "<hr>");
        }

        if (!string.IsNullOrWhiteSpace(Item.Email))
        {
            builder.OpenComponent<DirectoryItemModalContactDetails>(32);
            builder.AddAttribute(33, "Data", Item.Email);
            builder.AddAttribute(34, "Icon", "email.png");
            // Only the primary address is clickable. It is handed to the JS helper together with a
            // null second argument.
            builder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<object>(this, async () => await JsHelperService.OpenEmailClientAsync(Item.Email, null)));
            builder.AddAttribute(36, "AltText", "email icon");
            builder.CloseComponent();
        }

        // GetExtraWithMatchingTitle yields null when Item.Extras is null, hence the check before
        // iterating. Extra emails show as "Key: Value" text with no OnClick, so they are not
        // interactive.
        var extraEmails = GetExtraEmails();
        if (extraEmails.IsNotNullAndHasAny())
        {
            foreach (var email in extraEmails)
            {
                builder.OpenComponent<DirectoryItemModalContactDetails>(37);
                builder.AddAttribute(38, "Data", $"{email.Key}: {email.Value}");
                builder.AddAttribute(39, "Icon", "email.png");
                builder.AddAttribute(40, "AltText", "email icon");
                builder.CloseComponent();
            }
        }

        // The primary phone card gets no OnClick and no AltText, so it is display-only.
        if (!string.IsNullOrWhiteSpace(Item.PhoneNumber))
        {
            builder.OpenComponent<DirectoryItemModalContactDetails>(41);
            builder.AddAttribute(42, "Data", Item.PhoneNumber);
            builder.AddAttribute(43, "Icon", "phone.png");
            builder.CloseComponent();
        }

        var extraPhoneNumbers = GetExtraPhoneNumbers();
        if (extraPhoneNumbers.IsNotNullAndHasAny())
        {
            foreach (var phoneNumber in extraPhoneNumbers)
            {
                builder.OpenComponent<DirectoryItemModalContactDetails>(44);
                builder.AddAttribute(45, "Data", $"{phoneNumber.Key}: {phoneNumber.Value}");
                builder.AddAttribute(46, "Icon", "phone.png");
                builder.AddAttribute(47, "AltText", "phone icon");
                builder.CloseComponent();
            }
        }

        // The card shows the fixed word "Website". The actual URL appears only as the tooltip and
        // is opened through OpenLinkAsync.
        if (!string.IsNullOrWhiteSpace(Item.Link))
        {
            builder.OpenComponent<DirectoryItemModalContactDetails>(48);
            builder.AddAttribute(49, "Data", "Website");
            builder.AddAttribute(50, "Icon", "link.png");
            builder.AddAttribute(51, "Tooltip", Item.Link);
            builder.AddAttribute(52, "OnClick", EventCallback.Factory.Create<object>(this, async () => await OpenLinkAsync(Item.Link)));
            builder.AddAttribute(53, "AltText", "website icon");
            builder.CloseComponent();
        }

        // Extra links use the entry Key as the visible text and the Value as both tooltip and
        // click target.
        var extraLinks = GetExtraLinks();
        if (extraLinks.IsNotNullAndHasAny())
        {
            foreach (var link in extraLinks)
            {
                builder.OpenComponent<DirectoryItemModalContactDetails>(54);
                builder.AddAttribute(55, "Data", link.Key);
                builder.AddAttribute(56, "Icon", "link.png");
                builder.AddAttribute(57, "Tooltip", link.Value?.ToString());
                // The C# foreach variable is fresh on each iteration, so each card's lambda
                // captures its own link rather than the last one.
                builder.AddAttribute(58, "OnClick", EventCallback.Factory.Create<object>(this, async () => await OpenLinkAsync(link.Value.ToString())));
                builder.AddAttribute(59, "AltText", "website icon");
                builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// BuildRenderTree dereferences Item without checks, so a missing Item is turned into an
    /// ArgumentNullException when parameters are set.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Item is null) throw new ArgumentNullException(nameof(Item));
    }

    /// <summary>
    /// Delegates to the JS helper's absolute-URL navigation with its flag argument set to true.
    /// </summary>
    private async Task OpenLinkAsync(string link)
    {
        await JsHelperService.NavigateToAbsoluteUrlAsync(link, true);
    }

    private IEnumerable<DirectoryExtraFieldValue> GetExtraEmails()
    {
        return GetExtraWithMatchingTitle("Email");
    }
    private IEnumerable<DirectoryExtraFieldValue> GetExtraPhoneNumbers()
    {
        return GetExtraWithMatchingTitle("Phone");
    }

    private IEnumerable<DirectoryExtraFieldValue> GetExtraLinks()
    {
        return GetExtraWithMatchingTitle("Website");
    }

    /// <summary>
    /// Keys are matched by case-insensitive substring. "Work Email" matches "Email", and
    /// "Telephone" matches "Phone". Entries with a null Value are dropped, then each entry's Value
    /// collection is flattened, so one key can contribute several cards. A key containing two match
    /// words, such as "Email/Website", feeds both lists. The result is lazy and is re-evaluated
    /// each time it is enumerated.
    /// </summary>
    private IEnumerable<DirectoryExtraFieldValue> GetExtraWithMatchingTitle(string match)
    {
        return Item.Extras?.Where(x => x.Key.Contains(match, StringComparison.OrdinalIgnoreCase) && x.Value is not null).SelectMany(x => x.Value);
    }
}
