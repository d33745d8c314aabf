/*
 * Renders one question of a digital test form, rejecting a missing Field and caching the question
 * number as text for the markup on each parameter update.
 */
using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.DigitalTest
{
    public partial class DigitalTestFormField : ComponentBase
    {
        [Parameter]
        public int QuestionNumber { get; set; }

        [Parameter, EditorRequired]
        public DigitalTestFormViewModelField Field { get; set; }

        private string QuestionNumberAsString;

        protected override void OnParametersSet()
        {
            if (Field is null)
                throw new ArgumentNullException(nameof(Field));
            QuestionNumberAsString = QuestionNumber.ToString();
        }
    }
}
