/*
 * Renders a quiz tile whose image area, title and footer link come from its parameters. Both the
 * whole card and the footer link raise the same OnClick callback. OnParametersSet supplies a
 * default background image when neither an icon nor a background image was given. That guarantees
 * at least one image and, through GetBackgroundColourStyle, decides whether Color is shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.QuickQuiz.Components;

public class QuickQuizCard : ComponentBase
{
    /// <summary>
    /// A valueless attribute placed on every built element and written into the raw markup strings,
    /// so style rules bound to it reach this tile.
    /// </summary>
    private const string CssScope = "b-2wp0pqdwav";

    [Parameter]
    public EventCallback OnClick { get; set; }

    [Parameter]
    public string Name { get; set; }

    [Parameter]
    public string BackgroundImage { get; set; }

    [Parameter]
    public string Icon { get; set; }

    [Parameter]
    public string Color { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-md-6 col-xl-3 mb-4 d-flex flex-column");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card flex-grow-1 bg-grey");
        // Clicking anywhere on the card raises OnClick.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(6, "style", "cursor: pointer");
        builder.AddAttribute(7, CssScope);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card course-icon-card");
        // Computed on each render from BackgroundImage, after OnParametersSet has applied any
        // default.
        builder.AddAttribute(10, "style", GetBackgroundColourStyle());
        builder.AddAttribute(11, CssScope);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "card-body quiz-icon-card-body");
        builder.AddAttribute(14, CssScope);

        // Either image, or both, may be drawn. After OnParametersSet at least one of them is
        // non-blank, so this area is never left without an image.
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(15, "img");
            builder.AddAttribute(16, "class", "card-img-top quiz-icon-image");
            builder.AddAttribute(17, "src", Icon);
            builder.AddAttribute(18, "alt", $"{Name} icon");
            builder.AddAttribute(19, CssScope);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(BackgroundImage))
        {
            builder.OpenElement(20, "img");
            builder.AddAttribute(21, "class", "card-img-top course-image");
            builder.AddAttribute(22, "src", BackgroundImage);
            builder.AddAttribute(23, "alt", $"{Name} image");
            builder.AddAttribute(24, CssScope);
            builder.CloseElement();
        }

        // Closes the icon card body and then the icon card.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n\n        ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "card-body");
        builder.AddAttribute(28, CssScope);
        builder.OpenElement(29, "h5");
        builder.AddAttribute(30, "class", "card-title quiz-card-title");
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, Name);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(33, "\n        <hr class=\"bg-danger ms-4 me-4\" style=\"margin: 0rem 0px;\" b-2wp0pqdwav>\n        ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "card-footer bg-transparent border-0");
        builder.AddAttribute(36, CssScope);
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "row");
        builder.AddAttribute(39, CssScope);
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "col");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "small");
        builder.AddAttribute(44, CssScope);
        builder.OpenElement(45, "a");
        builder.AddAttribute(46, "class", "float-end btn-link text-main interactive");
        // The footer link raises the same OnClick as the card.
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // The link's click stops here, so the card's own click does not raise OnClick again.
        builder.AddEventStopPropagationAttribute(50, "onclick", true);
        builder.AddAttribute(48, CssScope);
        builder.AddMarkupContent(49, "\n                            Take Quick Quiz\n                            <i class=\"fa fa-chevron-right ms-1\" b-2wp0pqdwav></i>");
        // Closes the link, the small element, the column, the row and the footer in that order;
        // the two closes after them end the card and the outer column.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // When both are blank, the default logo is written into BackgroundImage itself, so the
        // render and GetBackgroundColourStyle both treat it as set.
        if (string.IsNullOrWhiteSpace(Icon) && string.IsNullOrWhiteSpace(BackgroundImage))
        {
            BackgroundImage = "/images/logos/privevio_login_logo.png";
        }
    }

    /// <summary>
    /// Color is shown only when there is no background image, which after defaulting means an
    /// icon-only card. Icon "/q.svg" with Color "#c00" gives "background-color: #c00", while any
    /// background image gives transparent.
    /// </summary>
    private string GetBackgroundColourStyle()
        => string.IsNullOrWhiteSpace(BackgroundImage)
            ? $"background-color: {Color}"
            : "background-color: transparent";
}
