// Stand-in for Telerik.Blazor's TelerikDateTimePicker: the browser's own date and time input, kept between Min and Max.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using System.Linq.Expressions;

namespace Telerik.Blazor.Components;

/// <summary>
/// Picks a date and time for Value (a DateTime or DateTime?) between Min and Max; a value outside
/// them is moved to the nearer one, and a cleared or unreadable entry is ignored.
/// </summary>
public class TelerikDateTimePicker<TValue> : ComponentBase
{
    private const string InputFormat = "yyyy-MM-ddTHH:mm";

    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    [Parameter]
    public Expression<Func<TValue>>? ValueExpression { get; set; }

    [Parameter]
    public DateTime Min { get; set; } = DateTime.MinValue;

    [Parameter]
    public DateTime Max { get; set; } = DateTime.MaxValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "datetime-local");
        builder.AddAttribute(2, "class", "k-datetimepicker");
        builder.AddAttribute(3, "min", Min.ToString(InputFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(4, "max", Max.ToString(InputFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(5, "value", Value is DateTime date ? date.ToString(InputFormat, CultureInfo.InvariantCulture) : null);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ChangeValueAsync(args.Value?.ToString())));
        builder.CloseElement();
    }

    private async Task ChangeValueAsync(string? text)
    {
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
        {
            return;
        }

        date = date < Min ? Min : date > Max ? Max : date;
        Value = (TValue)(object)date;
        await ValueChanged.InvokeAsync(Value);
    }
}
