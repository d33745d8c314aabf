using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Pages.Certificates;

/// <summary>
/// One digital test result: the course, the score, the date it was taken and whether it is
/// certified.
/// </summary>
public partial class CertificateCard : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public DigitalTestResult Result { get; set; } = null!;

    protected override void OnParametersSet()
    {
        if (Result is null)
        {
            throw new ArgumentNullException(nameof(Result));
        }
    }
}
