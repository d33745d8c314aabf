/*
 * A generic Blazor component that filters a caller's `Data` by a date drawn from each item. It
 * shows one radio button per filter mode and, in Custom mode, a pair of Telerik date pickers.
 * `OnParametersSet` checks the required parameters and takes the custom range bounds from the
 * earliest and latest item dates. A radio change or picker edit updates the component's state and
 * then runs the matching filter. Each filter converts item dates to local time and hands the
 * result to `OnFilter`; All hands over `Data` unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MShortt.NET.Helpers.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace ABLEWeb.Shared.Components
{
    public class DateFilterer<T> : ComponentBase
    {
        [Parameter]
        [EditorRequired]
        public IEnumerable<T> Data { get; set; }

        [Parameter]
        [EditorRequired]
        public Func<T, DateTime> PropertySelector { get; set; }

        [Parameter]
        [EditorRequired]
        public string RadioButtonGroup { get; set; }

        [Parameter]
        public EventCallback<IEnumerable<T>> OnFilter { get; set; }

        /// <summary>
        /// Starts at All (set in the constructor), so the All radio is checked before any user
        /// choice.
        /// </summary>
        private DateFilterMode Mode;
        /// <summary>
        /// Seeded from the data bounds in `OnParametersSet` only while null, so a range the user
        /// picks survives later parameter updates.
        /// </summary>
        private DateTime? CustomStartDate;
        private DateTime? CustomEndDate;
        /// <summary>
        /// Stays at `default(DateTime)` if `Data` is empty on the first parameter set; later empty
        /// sets keep the previous bounds.
        /// </summary>
        private DateTime EarliestPossibleCustomStartDate;
        private DateTime LatestPossibleCustomEndDate;

        /// <summary>
        /// Gates the date pickers, so they render only after `OnParametersSet` has filled both
        /// custom dates.
        /// </summary>
        private bool CustomDateRangeBoundsInitialized => CustomStartDate.HasValue && CustomEndDate.HasValue;

        public DateFilterer()
        {
            Mode = DateFilterMode.All;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // `GetValues` returns members in underlying-value order, so the radio order and the
            // index in each id follow the enum's declared values.
            DateFilterMode[] modes = Enum.GetValues<DateFilterMode>();
            for (int i = 0; i < modes.Length; i++)
            {
                DateFilterMode mode = modes[i];
                // With a group of "orders", this gives ids "orders0", "orders1" and so on, which
                // the label's "for" attribute below points to.
                string id = $"{RadioButtonGroup}{i}";

                // Sequence numbers are fixed per source position and repeat on each loop pass,
                // which lets the render diff match elements across renders.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "form-check form-check-inline");

                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "class", "form-check-input interactive");
                builder.AddAttribute(4, "type", "radio");
                builder.AddAttribute(5, "name", RadioButtonGroup);
                // The enum value goes out as its text, which `HandleFilterModeChangeAsync` parses
                // back with `Enum.Parse`.
                builder.AddAttribute(6, "value", mode);
                builder.AddAttribute(7, "id", id);
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleFilterModeChangeAsync));
                builder.AddAttribute(9, "checked", Mode == mode);
                builder.CloseElement();

                builder.OpenElement(10, "label");
                builder.AddAttribute(11, "class", "form-check-label interactive");
                builder.AddAttribute(12, "for", id);
                builder.AddContent(13, GetLabel(mode));
                builder.CloseElement();

                builder.CloseElement();
            }

            // The pickers appear only in Custom mode and only once both range ends exist.
            if (Mode == DateFilterMode.Custom && CustomDateRangeBoundsInitialized)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "row mt-3 me-2");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "col-md-6 col-xl-4");
                builder.AddMarkupContent(18, "<label><b>Start Date:</b></label>");
                // The picker is nullable, so clearing it reaches the handler as null rather than
                // failing to bind.
                builder.OpenComponent<TelerikDateTimePicker<DateTime?>>(19);
                builder.AddAttribute(20, "Value", CustomStartDate);
                builder.AddAttribute(21, "ValueExpression", (Expression<Func<DateTime?>>)(() => CustomStartDate));
                // A cleared picker reports null, which starts the range at the earliest date (and a
                // cleared end ends it at the latest).
                builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, date => HandleCustomStartDateChangeAsync(date ?? EarliestPossibleCustomStartDate)));
                // Both pickers share the same bounds, the span of dates present in the data.
                builder.AddAttribute(23, "Min", EarliestPossibleCustomStartDate);
                builder.AddAttribute(24, "Max", LatestPossibleCustomEndDate);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "col-md-6 col-xl-4");
                builder.AddMarkupContent(27, "<label><b>End Date:</b></label>");
                builder.OpenComponent<TelerikDateTimePicker<DateTime?>>(28);
                builder.AddAttribute(29, "Value", CustomEndDate);
                builder.AddAttribute(30, "ValueExpression", (Expression<Func<DateTime?>>)(() => CustomEndDate));
                builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, date => HandleCustomEndDateChangeAsync(date ?? LatestPossibleCustomEndDate)));
                builder.AddAttribute(32, "Min", EarliestPossibleCustomStartDate);
                builder.AddAttribute(33, "Max", LatestPossibleCustomEndDate);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        protected override void OnParametersSet()
        {
            // Validation runs on every parameter set, so a parent that later passes null fails at
            // once.
            if (Data == null)
            {
                throw new ArgumentNullException(nameof(Data));
            }
            else if (PropertySelector == null)
            {
                throw new ArgumentNullException(nameof(PropertySelector));
            }
            else if (string.IsNullOrWhiteSpace(RadioButtonGroup))
            {
                throw new NullEmptyWhiteSpaceException(nameof(RadioButtonGroup));
            }

            if (Data.Any())
            {
                // Min and Max each enumerate `Data` again through the selector. The `?.` and `??`
                // fallbacks cannot apply here, because `Data` was checked non-null and non-empty.
                var dates = Data?.Select(x => this.PropertySelector(x));
                // `ToLocalTime` treats Unspecified-kind values as UTC and leaves Local values
                // unchanged, so bounds share the local clock used by the filters.
                EarliestPossibleCustomStartDate = (dates?.Min() ?? DateTime.MinValue).ToLocalTime();
                LatestPossibleCustomEndDate = (dates?.Max() ?? DateTime.MaxValue).ToLocalTime();
            }

            if (CustomStartDate == null)
            {
                CustomStartDate = EarliestPossibleCustomStartDate;
            }

            if (CustomEndDate == null)
            {
                CustomEndDate = LatestPossibleCustomEndDate;
            }
        }

        /// <summary>
        /// ThisWeek, ThisMonth and ThisYear get spaced display text; any other mode, such as All or
        /// Custom, shows its enum name.
        /// </summary>
        private string GetLabel(DateFilterMode mode)
        {
            return mode switch
            {
                DateFilterMode.ThisWeek => "This Week",
                DateFilterMode.ThisMonth => "This Month",
                DateFilterMode.ThisYear => "This Year",
                _ => mode.ToString(),
            };
        }

        private async Task HandleFilterModeChangeAsync(ChangeEventArgs eventArgs)
        {
            // `Enum.Parse` accepts either the member name or its numeric text, and throws on
            // anything else.
            string value = eventArgs.Value.ToString();
            Mode = Enum.Parse<DateFilterMode>(value);
            await FilterAsync();
        }

        private async Task HandleCustomStartDateChangeAsync(DateTime date)
        {
            // Relabels the picked ticks as Local without shifting the clock time, matching the
            // local-time item dates it is compared with.
            CustomStartDate = new DateTime(date.Ticks, DateTimeKind.Local);
            // If the new start passes the end, the end jumps to the latest bound rather than to
            // the start. For example, with the end at Mar 5, picking a start of Mar 10 resets the
            // end to the data's last date.
            if (CustomStartDate > CustomEndDate)
            {
                CustomEndDate = LatestPossibleCustomEndDate;
            }
            await FilterByCustomRangeAsync();
        }

        private async Task HandleCustomEndDateChangeAsync(DateTime date)
        {
            CustomEndDate = new DateTime(date.Ticks, DateTimeKind.Local);
            // Mirrors the start handler: an end before the start sends the start back to the
            // earliest bound.
            if (CustomEndDate < CustomStartDate)
            {
                CustomStartDate = EarliestPossibleCustomStartDate;
            }
            await FilterByCustomRangeAsync();
        }

        /// <summary>
        /// Public, so a parent can re-run the current filter, e.g. after replacing `Data`.
        /// </summary>
        public async Task FilterAsync()
        {
            // Read once, so month and year come from the same instant even across a midnight or
            // year boundary.
            DateTime now = DateTime.Now;
            switch (Mode)
            {
                case DateFilterMode.All:
                    await ResetAsync();
                    break;
                case DateFilterMode.ThisWeek:
                    await FilterByWeekAsync(now);
                    break;
                case DateFilterMode.ThisMonth:
                    await FilterByMonthAsync(now.Month, now.Year);
                    break;
                case DateFilterMode.ThisYear:
                    await FilterByYearAsync(now.Year);
                    break;
                case DateFilterMode.Custom:
                    await FilterByCustomRangeAsync();
                    break;
                default:
                    // Reached only by a `DateFilterMode` value this switch has no case for.
                    throw new InvalidOperationException($"{nameof(DateFilterMode)} \"{Mode}\" currently not supported.");
            }
        }

        private async Task FilterByWeekAsync(DateTime date)
        {
            if (date.Kind != DateTimeKind.Local)
            {
                date = date.ToLocalTime();
            }
            DateTime weekStart = date; //Weeks start on Sunday in N. America, but may start on Monday elsewhere i.e. Europe
            DateTime weekEnd = date; //Weeks end on Saturday in N. America, but may end on Sunday elsewhere i.e. Europe
            // Walks back to the culture's first weekday. In en-US (Sunday first), Wednesday steps
            // back three days to Sunday.
            while (weekStart.DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)
            {
                weekStart = weekStart.AddDays(-1);
            }
            // Walks forward until the next day would be the first weekday. With Sunday as 0,
            // Saturday gives (6+1)%7 = 0 and stops, so the week runs Sunday through Saturday.
            while (((int)weekEnd.DayOfWeek + 1) % 7 != (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)
            {
                weekEnd = weekEnd.AddDays(1);
            }

            // `Where` is deferred, so the selector runs only when the `OnFilter` handler
            // enumerates the result.
            IEnumerable<T> filtered = Data.Where(x =>
            {
                var dateTime = PropertySelector(x).ToLocalTime();
                // Comparing `.Date` values makes both ends whole days, so items late on the last
                // day still match.
                return dateTime.Date >= weekStart.Date && dateTime.Date <= weekEnd.Date;
            });
            await this.OnFilter.InvokeAsync(filtered);
        }

        private async Task FilterByMonthAsync(int month, int year)
        {
            IEnumerable<T> filtered = Data.Where(x =>
            {
                var date = PropertySelector(x).ToLocalTime();
                // Checking the year as well keeps the same month of other years out.
                return date.Month == month && date.Year == year;
            });
            await this.OnFilter.InvokeAsync(filtered);
        }

        private async Task FilterByYearAsync(int year)
        {
            // Each item's date is made local before taking its year, so items near midnight on New
            // Year's Eve land in the local year.
            IEnumerable<T> filtered = Data.Where(x => PropertySelector(x).ToLocalTime().Year == year);
            await this.OnFilter.InvokeAsync(filtered);
        }

        private async Task FilterByCustomRangeAsync()
        {
            // Deferred like the other filters, so the lambda reads `CustomStartDate` and
            // `CustomEndDate` as they stand when the result is enumerated, not when it is built.
            IEnumerable<T> filtered = Data.Where(x =>
            {
                DateTime date = PropertySelector(x);
                date = date.ToLocalTime();
                // Both bounds are inclusive. A lifted comparison with a null bound yields false,
                // so the item is excluded.
                if (date >= CustomStartDate)
                {
                    return date <= CustomEndDate;
                }
                return false;
            });
            await this.OnFilter.InvokeAsync(filtered);
        }

        private async Task ResetAsync()
        {
            // Passes the caller's own sequence through untouched, not a copy.
            await this.OnFilter.InvokeAsync(this.Data);
        }
    }
}
