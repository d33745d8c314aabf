// Stand-in for Telerik.Blazor's TelerikStepper and StepperStep: a numbered list of steps marking the current one.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>
/// Numbers the steps declared in StepperSteps, marking those before Value (counted from 0) done and
/// Value current. A step that is not disabled can be clicked to move to it; when Linear, only to
/// the step next to the current one.
/// </summary>
public class TelerikStepper : ComponentBase
{
    private readonly List<StepperStep> Steps = new();

    [Parameter]
    public int Value { get; set; }

    [Parameter]
    public EventCallback<int> ValueChanged { get; set; }

    [Parameter]
    public bool Linear { get; set; }

    [Parameter]
    public RenderFragment? StepperSteps { get; set; }

    internal void AddStep(StepperStep step) => Steps.Add(step);

    internal void RemoveStep(StepperStep step) => Steps.Remove(step);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<TelerikStepper>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            // The steps only register themselves; the list is drawn after them.
            contentBuilder.AddContent(4, StepperSteps);
            contentBuilder.OpenComponent<DeferredContent>(5);
            contentBuilder.AddAttribute(6, "ChildContent", (RenderFragment)BuildSteps);
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSteps(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ol");
        builder.AddAttribute(1, "class", "k-stepper");
        for (int i = 0; i < Steps.Count; i++)
        {
            int index = i;
            bool reachable = !Steps[i].Disabled && (!Linear || Math.Abs(i - Value) == 1);

            builder.OpenElement(2, "li");
            builder.AddAttribute(3, "class", i < Value ? "k-step k-step-done" : i == Value ? "k-step k-step-current" : "k-step");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "disabled", !reachable);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeValueAsync(index)));
            builder.AddContent(8, i + 1);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async Task ChangeValueAsync(int index)
    {
        Value = index;
        await ValueChanged.InvokeAsync(index);
    }
}

/// <summary>
/// One step of a TelerikStepper.
/// </summary>
public class StepperStep : ComponentBase, IDisposable
{
    [CascadingParameter]
    private TelerikStepper? Stepper { get; set; }

    /// <summary>
    /// Stops the user from clicking to this step.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    protected override void OnInitialized() => Stepper?.AddStep(this);

    public void Dispose() => Stepper?.RemoveStep(this);
}
