/*
 * Renders one story chapter as a clickable card: an image area, the chapter name, a divider and an
 * Explore link in the footer. A click on the card or on the link raises the parent's OnClick.
 * OnParametersSet checks the parameters before rendering. It rejects a blank Name, and it puts in
 * a placeholder background when neither an icon nor a background image is given, so the card
 * always shows at least one image.
 */
using MShortt.NET.Helpers.Exceptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.Stories.Components
{
    public class StoryChapterCard : ComponentBase
    {
        /// <summary>
        /// CSS isolation scope marker added to every element so the component's scoped styles
        /// apply; the literal markup strings below repeat the same value and must be kept in step
        /// with it.
        /// </summary>
        private const string ScopeAttribute = "b-8d30z2a67x";

        [Parameter] public EventCallback OnClick { get; set; }
        [Parameter, EditorRequired] public string Name { get; set; }
        [Parameter] public string BackgroundImage { get; set; }
        [Parameter] public string Icon { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Bootstrap columns: two cards per row from the medium breakpoint, four from
            // extra-large.
            builder.AddAttribute(1, "class", "col-md-6 col-xl-3 mb-4 d-flex flex-column");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card flex-grow-1 bg-grey");
            // Wraps the parent's callback so that the whole card acts as a button.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddAttribute(6, "style", "cursor: pointer");
            builder.AddAttribute(7, ScopeAttribute);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card story-icon-card");
            builder.AddAttribute(10, "style", "background-color: transparent");
            builder.AddAttribute(11, ScopeAttribute);
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card-body story-icon-card-body");
            builder.AddAttribute(14, ScopeAttribute);

            // Icon and background image are independent; when both are set, both images render,
            // icon first.
            if (!string.IsNullOrWhiteSpace(Icon))
            {
                builder.OpenElement(15, "img");
                builder.AddAttribute(16, "class", "card-img-top story-icon-image");
                builder.AddAttribute(17, "src", Icon);
                // With Name "Chapter 1" the alt text is "Chapter 1 icon".
                builder.AddAttribute(18, "alt", $"{Name} icon");
                builder.AddAttribute(19, ScopeAttribute);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(BackgroundImage))
            {
                builder.OpenElement(20, "img");
                builder.AddAttribute(21, "class", "card-img-top story-image");
                builder.AddAttribute(22, "src", BackgroundImage);
                builder.AddAttribute(23, "alt", $"{Name} image");
                builder.AddAttribute(24, ScopeAttribute);
                builder.CloseElement();
            }

            // Closes the icon card body and the icon card.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n\n        ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "card-body");
            builder.AddAttribute(28, ScopeAttribute);
            builder.OpenElement(29, "h5");
            builder.AddAttribute(30, "class", "card-title story-card-title");
            builder.AddAttribute(31, ScopeAttribute);
            builder.AddContent(32, Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n        <hr class=\"bg-danger ms-4 me-4\" style=\"margin: 0rem 0px;\" b-8d30z2a67x>\n        ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "card-footer bg-transparent border-0");
            builder.AddAttribute(36, ScopeAttribute);
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "row");
            builder.AddAttribute(39, ScopeAttribute);
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "col");
            builder.AddAttribute(42, ScopeAttribute);
            builder.OpenElement(43, "small");
            builder.AddAttribute(44, ScopeAttribute);
            builder.OpenElement(45, "a");
            builder.AddAttribute(46, "class", "float-end btn-link text-main interactive");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            // The link's click stops here, so the card's own click does not raise OnClick again.
            builder.AddEventStopPropagationAttribute(50, "onclick", true);
            builder.AddAttribute(48, ScopeAttribute);
            builder.AddMarkupContent(49, "\n                            Explore\n                            <i class=\"fa fa-chevron-right ms-1\" b-8d30z2a67x></i>");
            // Closes the link, the small element, the column, the row and the footer.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the card and the outer column.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs each time the parent supplies parameters and before the render that follows, so the
        /// checks cover every update, not just the first.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                // Thrown for null, empty or whitespace names; the EditorRequired mark alone only
                // produces an editor warning.
                throw new NullEmptyWhiteSpaceException(nameof(Name));
            }

            if (string.IsNullOrWhiteSpace(Icon) && string.IsNullOrWhiteSpace(BackgroundImage))
            {
                // Only this fallback is applied; an Icon given without a background keeps the icon
                // alone.
                BackgroundImage = "/images/tile_placeholder.png";
            }
        }
    }
}
