/*
 * Renders a row of clickable cards, one per item, using caller-supplied functions for each item's
 * title, background image and optional icon. A null or empty `Items` shows a one-line "There are
 * currently no …" heading instead. `OnParametersSet` throws when either required selector is
 * missing, before `BuildRenderTree` calls them. Both the card and its Explore link report clicks
 * through `HandleClickAsync`, which does nothing when no `OnClick` handler is bound.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MShortt.NET.Helpers.Extensions;

namespace ABLEWeb.Shared.Components;

public class ItemSelector<T> : ComponentBase
{
    /// <summary>
    /// Used only in the empty message. A blank value gives "items", and "courses" gives "There are
    /// currently no courses."
    /// </summary>
    [Parameter]
    public string ItemsName { get; set; }

    [Parameter]
    public IEnumerable<T> Items { get; set; }

    [Parameter]
    [EditorRequired]
    public Func<T, string> TitleSelector { get; set; }

    [Parameter]
    [EditorRequired]
    public Func<T, string> BackgroundImageSelector { get; set; }

    /// <summary>
    /// Optional. When it is null or returns a blank string, no icon image is rendered for that
    /// item.
    /// </summary>
    [Parameter]
    public Func<T, string> IconSelector { get; set; }

    [Parameter]
    public EventCallback<T> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Covers both null and empty, so no row container is rendered without items.
        if (Items.IsNullOrEmpty())
        {
            builder.OpenElement(0, "h5");
            builder.AddMarkupContent(1, "\n        There are currently no ");
            builder.AddContent(2, string.IsNullOrWhiteSpace(ItemsName) ? "items" : ItemsName);
            builder.AddMarkupContent(3, ".\n    ");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");

        foreach (T item in Items)
        {
            // The selectors are called once per item on every render, so they run again whenever
            // the component re-renders.
            string title = TitleSelector(item);
            string backgroundImage = BackgroundImageSelector(item);
            // The null-conditional call gives a null icon when no `IconSelector` is set, which the
            // check below treats as no icon.
            string icon = IconSelector?.Invoke(item);
            // A blank background falls back to the placeholder tile image, so every card has an
            // image.
            string imageSource = string.IsNullOrWhiteSpace(backgroundImage) ? "/images/tile_placeholder.png" : backgroundImage;

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col d-flex flex-column mb-4");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card flex-grow-1");
            // The whole card and the Explore link both raise the same click, so the item is
            // reported whichever is clicked; the link's click stops at the link, so it is reported
            // once.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleClickAsync(item)));
            builder.AddAttribute(11, "style", "cursor: pointer");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card item-icon-card");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card-body item-icon-card-body");

            builder.OpenElement(16, "img");
            builder.AddAttribute(17, "class", "card-img-top item-image");
            builder.AddAttribute(18, "src", imageSource);
            // The title doubles as alternative text, for example "Maths image".
            builder.AddAttribute(19, "alt", title + " image");
            builder.CloseElement();

            // The second image is added only for a non-blank icon value.
            if (!string.IsNullOrWhiteSpace(icon))
            {
                builder.OpenElement(20, "img");
                builder.AddAttribute(21, "class", "card-img-top item-icon-image");
                builder.AddAttribute(22, "src", icon);
                builder.AddAttribute(23, "alt", title + " icon");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "card-body");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "row");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col");
            builder.OpenElement(30, "h5");
            builder.AddAttribute(31, "class", "card-title item-card-title");
            builder.OpenElement(32, "b");
            builder.AddContent(33, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(34, "<hr class=\"bg-danger ms-4 me-4\">");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "card-footer bg-transparent border-0 pt-0 pb-3");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "row");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "col");
            builder.OpenElement(41, "small");
            builder.OpenElement(42, "a");
            builder.AddAttribute(43, "class", "float-end btn-link text-main");
            builder.AddAttribute(44, "style", "cursor: pointer");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleClickAsync(item)));
            builder.AddEventStopPropagationAttribute(47, "onclick", true);
            builder.AddMarkupContent(46, "<span class=\"me-2\">Explore</span><i class=\"fa fa-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter set, before rendering, so a selector cleared by the parent fails
    /// here rather than with a null call inside the item loop.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (TitleSelector is null)
        {
            throw new ArgumentNullException(nameof(TitleSelector));
        }

        if (BackgroundImageSelector is null)
        {
            throw new ArgumentNullException(nameof(BackgroundImageSelector));
        }
    }

    /// <summary>
    /// An unbound callback is skipped, so clicking a card without a parent handler is harmless.
    /// </summary>
    private async Task HandleClickAsync(T item)
    {
        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync(item);
        }
    }
}
