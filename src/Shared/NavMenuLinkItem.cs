/*
 * Renders a navigation menu entry as an li wrapping a NavLink, which applies
 * nav-link-regular-active when the current address matches Link under the chosen Match rule. The
 * link body is an optional icon plus the title text. It is built in a separate render fragment
 * passed as the NavLink's child content. OnParametersSet requires a non-blank Link whenever
 * parameters are set.
 */
using MShortt.NET.Helpers;
using MShortt.NET.Helpers.Exceptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace ABLEWeb.Shared;

public partial class NavMenuLinkItem : NavMenuItem
{
    [Parameter, EditorRequired]
    public string? Link { get; set; }

    [Parameter]
    public bool TargetBlank { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public NavLinkMatch Match { get; set; }

    [Inject]
    NavigationManager? navigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item nav-item-hoverable");

        builder.OpenComponent<NavLink>(2);
        builder.AddAttribute(3, "ActiveClass", "nav-link-regular-active");
        builder.AddAttribute(4, "Match", Match);
        builder.AddAttribute(5, "href", Link);
        // When TargetBlank is false, target="_self" is still written explicitly.
        builder.AddAttribute(6, "target", TargetBlank ? "_blank" : "_self");
        builder.AddAttribute(7, "class", "nav-link nav-link-regular");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildLinkContent);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildLinkContent(RenderTreeBuilder builder)
    {
        // The caller's Class comes after the collapse class; for example, expanded with Class null
        // gives "nav-item-text" followed by two spaces.
        var textClass = "nav-item-text " + (NavMenuCollapsed ? "sidebar-collapsed" : string.Empty) + " " + Class;

        if (!string.IsNullOrEmpty(Image))
        {
            builder.OpenElement(9, "i");
            builder.OpenElement(10, "img");
            builder.AddAttribute(11, "class", "menuIcons");
            builder.AddAttribute(12, "src", "/images/menu-icons/" + Image);
            builder.AddAttribute(13, "alt", AltText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", textClass);
        builder.AddContent(16, Title);
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Null, empty and whitespace-only links all throw when parameters are set, rather than
        // rendering a link with no usable href.
        if (string.IsNullOrWhiteSpace(Link))
        {
            throw new NullEmptyWhiteSpaceException(nameof(Link));
        }
    }
}
