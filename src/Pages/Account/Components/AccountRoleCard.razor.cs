/*
 * Renders one card for a UserOrganisationListItem: an image, the organisation name, the role name
 * as a label, and up to two buttons. Each button is drawn only when the parent binds its
 * EventCallback, and a click hands the card's current Data back to that callback. OnParametersSet
 * rejects a null Data before any render reads it.
 */
using ABLEWeb.Helpers;
using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.Account.Components;

/// <summary>
/// One organisation-role pairing of the user: its image, organisation and role, with a switch
/// button and a remove button, each shown only when its callback is set.
/// </summary>
public class AccountRoleCard : ComponentBase
{
    /// <summary>
    /// Last fallback passed to StringHelper.ReturnStringOrFallback, after the item's own ImageUrl
    /// and the PlaceholderImage parameter.
    /// </summary>
    private const string DefaultImage = "/images/profile_placeholder.png";

    [Parameter, EditorRequired]
    public UserOrganisationListItem Data { get; set; }

    /// <summary>
    /// Shown when the role has no image of its own.
    /// </summary>
    [Parameter]
    public string? PlaceholderImage { get; set; }

    /// <summary>
    /// Null or empty keeps the default text "Switch".
    /// </summary>
    [Parameter]
    public string? SwitchButtonTextOverride { get; set; }

    [Parameter]
    public EventCallback<UserOrganisationListItem> OnSwitchButtonClicked { get; set; }

    [Parameter]
    public EventCallback<UserOrganisationListItem> OnRemoveButtonClicked { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card account-role-card mb-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body d-flex align-items-center");

        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "class", "profile-org-image me-3");
        builder.AddAttribute(6, "src", StringHelper.ReturnStringOrFallback(Data.ImageUrl, PlaceholderImage, DefaultImage));
        builder.AddAttribute(7, "alt", Data.Name);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "flex-grow-1");
        builder.OpenElement(10, "b");
        builder.AddContent(11, Data.Name);
        builder.CloseElement();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "d-flex");
        builder.OpenElement(14, "label");
        builder.AddAttribute(15, "class", "bg-blue account-role-label");
        // Data.Role must not be null; OnParametersSet checks only Data itself.
        builder.AddContent(16, Data.Role.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // HasDelegate is false when the parent binds no handler, so a card without
        // OnSwitchButtonClicked shows no Switch button at all.
        if (OnSwitchButtonClicked.HasDelegate)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "btn btn-main text-white ms-2");
            // The lambda reads Data at click time, so the callback gets whatever item the card
            // holds when clicked, even after new parameters arrive.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSwitchButtonClicked.InvokeAsync(Data)));
            builder.AddContent(21, string.IsNullOrEmpty(SwitchButtonTextOverride) ? "Switch" : SwitchButtonTextOverride);
            builder.CloseElement();
        }

        if (OnRemoveButtonClicked.HasDelegate)
        {
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "btn btn-danger text-white ms-2");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveButtonClicked.InvokeAsync(Data)));
            builder.AddContent(26, "Remove");
            builder.CloseElement();
        }

        // Closes card-body, then the outer card; the order must mirror the two OpenElement calls
        // at the top.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs after each parameter update and before rendering, so a missing Data fails with a named
    /// ArgumentNullException instead of a NullReferenceException inside BuildRenderTree.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Data == null)
        {
            throw new ArgumentNullException(nameof(Data));
        }
    }
}
