// Stand-in for Telerik.Blazor's TelerikStepper and StepperStep: only the types and parameters that StepBar sets; StepBar is rendered by nothing, so they draw nothing.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components;

/// <summary>
/// Takes StepBar's parameters and draws nothing.
/// </summary>
public class TelerikStepper : ComponentBase
{
    [Parameter]
    public int Value { get; set; }

    [Parameter]
    public EventCallback<int> ValueChanged { get; set; }

    [Parameter]
    public bool Linear { get; set; }

    [Parameter]
    public RenderFragment? StepperSteps { get; set; }
}

/// <summary>
/// One step of a TelerikStepper; draws nothing.
/// </summary>
public class StepperStep : ComponentBase
{
    [Parameter]
    public bool Disabled { get; set; }
}
