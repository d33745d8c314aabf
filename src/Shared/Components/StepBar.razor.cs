/*
 * Shows a linear Telerik stepper with TotalSteps disabled steps and exposes CurrentStep for
 * two-way binding. Both values are checked once when the component initialises. When the stepper
 * reports a new value, HandleStepChangedAsync stores it, notifies the parent and then checks it
 * against TotalSteps again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Shared.Components;

public class StepBar : ComponentBase
{
	[Parameter]
	public int CurrentStep { get; set; }

	[Parameter]
	public int TotalSteps { get; set; }

	[Parameter]
	public EventCallback<int> CurrentStepChanged { get; set; }

	/// <summary>
	/// These checks run only at initialisation, so later parameter updates are not checked here.
	/// </summary>
	protected override void OnInitialized()
	{
		ValidateTotalSteps();
		ValidateCurrentStep();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Telerik.Blazor.Components.TelerikStepper>(0);
		builder.AddAttribute(1, "Value", CurrentStep);
		builder.AddAttribute(2, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, HandleStepChangedAsync));
		builder.AddAttribute(3, "Linear", true);
		builder.AddAttribute(4, "StepperSteps", (RenderFragment)(stepsBuilder =>
		{
			for (int i = 0; i < TotalSteps; i++)
			{
				stepsBuilder.OpenComponent<Telerik.Blazor.Components.StepperStep>(5);
				// Every step is disabled, so the steps themselves are not meant to be picked
				// directly.
				stepsBuilder.AddAttribute(6, "Disabled", true);
				stepsBuilder.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	private async Task HandleStepChangedAsync(int newStep)
	{
		CurrentStep = newStep;
		if (CurrentStepChanged.HasDelegate)
		{
			await CurrentStepChanged.InvokeAsync(newStep);
		}

		// This check runs after the parent has been notified, so an out-of-range step still
		// reaches the parent before the exception.
		ValidateCurrentStep();
	}

	private void ValidateTotalSteps()
	{
		if (TotalSteps < 1)
		{
			throw new ArgumentOutOfRangeException(nameof(TotalSteps), "Cannot be less than 1.");
		}
	}

	private void ValidateCurrentStep()
	{
		// With TotalSteps 3, a CurrentStep of 3 passes and 4 throws; values below TotalSteps,
		// including negatives, are not rejected.
		if (CurrentStep > TotalSteps)
		{
			throw new ArgumentOutOfRangeException(nameof(CurrentStep), "Cannot be greater than TotalSteps.");
		}
	}
}
