/*
 * Blazor card for a digital test course that shows a name with an icon or background image and
 * reports clicks through a callback; when neither an icon nor an image is supplied, it falls back
 * to a default logo image.
 */
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.DigitalTest.Components.DigitalTestCourseCard
{
    public partial class DigitalTestCourseCard : ComponentBase
    {
        [Parameter]
        public EventCallback OnClick { get; set; }

        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public string BackgroundImage { get; set; }

        [Parameter]
        public bool Locked { get; set; }

        [Parameter]
        public string Icon { get; set; }

        //Logic for the no icon / no background image situation.
        [Parameter]
        public string Color { get; set; }

        protected override void OnParametersSet()
        {
            // This runs on every parameter update, so a blank image is replaced before each
            // render.
            if (string.IsNullOrWhiteSpace(Icon) && string.IsNullOrWhiteSpace(BackgroundImage))
            {
                BackgroundImage = "/images/logos/ineqe_login_logo.png";
            }
        }

        /// <summary>
        /// Any image makes the background transparent, so Color only shows when an icon is set and
        /// no image is given; for example, Color "#f00" gives "background-color: #f00".
        /// </summary>
        private string GetBackgroundColourStyle()
        {
            if (!string.IsNullOrWhiteSpace(BackgroundImage))
            {
                return "background-color: transparent";
            }

            return "background-color: " + Color;
        }
    }
}
