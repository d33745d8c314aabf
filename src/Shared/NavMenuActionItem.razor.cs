/*
 * Renders a menu entry that runs a callback instead of navigating: an li holding a clickable div
 * with an optional icon and a title span. The supplied Action is wrapped in a mouse-event callback
 * bound to this component, and OnParametersSet rejects an item without a delegate.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Shared;

public class NavMenuActionItem : NavMenuItem
{
    [Parameter]
    public EventCallback Action { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When expanded this is "nav-item-text " with a trailing space; when collapsed it is
        // "nav-item-text sidebar-collapsed".
        var textClass = "nav-item-text " + (NavMenuCollapsed ? "sidebar-collapsed" : string.Empty);

        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item nav-item-hoverable");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "nav-link nav-link-regular interactive");
        builder.AddAttribute(4, "href", "#");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Action));

        // The icon markup is left out when Image is null or empty; otherwise the file name is
        // resolved under /images/menu-icons/.
        if (!string.IsNullOrEmpty(Image))
        {
            builder.OpenElement(6, "i");
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "class", "menuIcons");
            builder.AddAttribute(9, "src", "/images/menu-icons/" + Image);
            builder.AddAttribute(10, "alt", AltText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", textClass);
        builder.AddContent(13, Title);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        if (!Action.HasDelegate)
            throw new ArgumentException("No delegate provided.", nameof(Action));
    }
}
