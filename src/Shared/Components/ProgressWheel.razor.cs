/*
 * Renders a circular progress indicator for a Value from 0 to 100, turning it into a CSS rotation
 * and an inner text label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Shared.Components;

public class ProgressWheel : ComponentBase {
    /// <summary>
    /// Added to every element so that the component's isolated stylesheet matches them.
    /// </summary>
    private const string ScopeAttribute = "b-y91rt6ghaf";

    [Parameter]
    public int Value { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public bool HidePercentSymbol { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"circle-wrap mt-1 {Class}");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "circle");
        // The rotation is passed to the stylesheet as the --rotate custom property.
        builder.AddAttribute(5, "style", $"--rotate: {GetDegree()}");
        builder.AddAttribute(6, ScopeAttribute);
        builder.AddMarkupContent(7, GetMaskMarkup("full"));
        builder.AddMarkupContent(8, GetMaskMarkup("half"));

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "inside-circle");
        builder.AddAttribute(11, ScopeAttribute);
        builder.AddContent(12, GetInnerContent());
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet() {
        // This runs before each render, so GetDegree only ever sees values in range.
        if (Value < 0 || Value > 100) {
            throw new ArgumentException("Cannot be less than 0 or greater than 100.", nameof(Value));
        }
    }

    private static string GetMaskMarkup(string size) {
        return $"<div class=\"mask {size}\" {ScopeAttribute}><div class=\"fill bg-main\" {ScopeAttribute}></div></div>\n        ";
    }

    private string GetDegree() {
        // Maps 0–100 onto 0–180 degrees, rounding up: 50 gives 90deg, and 33 gives 59.4, which
        // becomes 60deg.
        int degree = (int)Math.Ceiling(180d * Value / 100d);

        return $"{degree}deg";
    }

    private string GetInnerContent() {
        // A Value of 42 shows as 42%, or as 42 when HidePercentSymbol is set.
        if (!HidePercentSymbol) {
            return $"{Value}%";
        }

        return Value.ToString();
    }
}
