using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.DigitalTest
{
    /// <summary>
    /// One attempt's result: its score on a progress wheel, whether it passed and a retake button.
    /// </summary>
    public partial class DigitalTestResultCard : ComponentBase
    {
        [Parameter, EditorRequired]
        public DigitalTestResult Result { get; set; }

        [Parameter]
        public EventCallback OnRetakeTest { get; set; }

        protected override void OnParametersSet()
        {
            if (Result is null)
                throw new ArgumentNullException(nameof(Result));
        }
    }
}
