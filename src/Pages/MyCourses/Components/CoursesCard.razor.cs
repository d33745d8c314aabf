/*
 * Renders a clickable course tile: an image over a background colour, the course name, and a
 * footer. For progressible courses the footer is a percentage progress bar with a chevron link;
 * for other courses it is an "Open" link. Both the card and the footer link invoke the parent's
 * OnClick. Before each render, OnParametersSet chooses the image, falling back to a default logo
 * when the course has none, and rejects progress values outside 0 to 100 for progressible courses.
 * The chosen image also decides whether the tile's background colour is transparent or the course
 * colour.
 */
using System;
using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.MyCourses.Components
{
    public class CoursesCard : ComponentBase
    {
        [Parameter] public Course Course { get; set; } = null!;
        [Parameter] public EventCallback OnClick { get; set; }
        [Parameter] public int Progress { get; set; }

        /// <summary>
        /// Assigned in OnParametersSet before every render, taking the course's image or the
        /// default logo. The render code and GetBackgroundColourStyle both read it.
        /// </summary>
        private string BackgroundImage { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-6 col-xl-3 mb-4 d-flex flex-column");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card flex-grow-1 bg-grey");
            // Wraps the parent's OnClick so that a click anywhere on the card invokes it.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddAttribute(5, "style", "cursor: pointer");

            // course image
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card course-icon-card");
            builder.AddAttribute(8, "style", GetBackgroundColourStyle());
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card-body course-icon-card-body");
            if (!string.IsNullOrWhiteSpace(BackgroundImage))
            {
                builder.OpenElement(11, "img");
                builder.AddAttribute(12, "class", "card-img-top course-image");
                builder.AddAttribute(13, "src", BackgroundImage);
                builder.AddAttribute(14, "alt", Course.Name + " image");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // course title
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card-body");
            builder.OpenElement(17, "h5");
            builder.AddAttribute(18, "class", "card-title course-card-title");
            builder.AddContent(19, Course.Name);
            builder.CloseElement();
            builder.CloseElement();

            // progress or open link
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card-footer bg-transparent border-0");
            if (Course.IsProgressible())
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "row");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "col");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "progress mb-1");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "progress-bar bg-main");
                builder.AddAttribute(30, "role", "progressbar");
                // Progress is used directly as a CSS width percentage; for example, 40 gives
                // "width: 40%;". Only progressible courses reach this bar, and for them
                // OnParametersSet has already limited Progress to the range 0 to 100.
                builder.AddAttribute(31, "style", "width: " + Progress + "%;");
                builder.AddAttribute(32, "aria-valuemin", "0");
                builder.AddAttribute(33, "aria-valuemax", "100");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "row");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "col");
                builder.OpenElement(38, "small");
                builder.AddAttribute(39, "class", "text-main");
                // The number and the "% complete" text are added as two separate text nodes, so 75
                // displays as "75% complete".
                builder.AddContent(40, Progress);
                builder.AddContent(41, "% complete");
                builder.CloseElement();
                builder.OpenElement(42, "a");
                builder.AddAttribute(43, "class", "float-end btn-link text-main");
                builder.AddAttribute(44, "style", "cursor: pointer");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
                // The link's click stops here, so the card's own click does not raise OnClick again.
                builder.AddEventStopPropagationAttribute(56, "onclick", true);
                builder.AddMarkupContent(46, "<i class=\"fa fa-chevron-right\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "row");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "col");
                builder.OpenElement(51, "a");
                builder.AddAttribute(52, "class", "float-end btn-link text-main");
                builder.AddAttribute(53, "style", "cursor: pointer");
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
                // Same stop-propagation as the progress link, applied here to the "Open" link for
                // non-progressible courses.
                builder.AddEventStopPropagationAttribute(57, "onclick", true);
                builder.AddMarkupContent(55, "Open <i class=\"fa fa-chevron-right\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Course is read without a null check, so a missing Course fails on the first property
        /// access here.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (string.IsNullOrWhiteSpace(Course.BackgroundImage))
            {
                // default image if there isn't one defined for this course
                BackgroundImage = "/images/logos/privevio_login_logo.png";
            }
            else
            {               
                BackgroundImage = Course.BackgroundImage;
            }

            // The range check applies only to progressible courses, for example 101 or -1 throws.
            // A non-progressible course accepts any value because its footer never shows Progress.
            if (Course.IsProgressible() && (Progress < 0 || Progress > 100))
            {
                throw new ArgumentOutOfRangeException(nameof(Progress));
            }
        }


        /// <summary>
        /// Reads BackgroundImage, so it depends on OnParametersSet having already assigned it for
        /// the current parameters.
        /// </summary>
        private string GetBackgroundColourStyle()
        {
            // if we have a background image then this will appear on 
            // top of any other background colour so we must set the background colour
            // to be transparent otherwise the background colour will still show around the
            // image - ugly!!
            
            // always set background colour though - don't do anything to change visibility
            // because if there is no background image and we don't set the background colour
            // to something meaningful then it will be taken from the navbar which is visible
            // through the card - ugly!
            
            return !string.IsNullOrWhiteSpace(BackgroundImage)
                ? "background-color: transparent"
                : "background-color: " + Course.Color;
        }
    }
}
