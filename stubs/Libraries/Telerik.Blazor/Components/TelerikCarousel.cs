// Stand-in for Telerik.Blazor's TelerikCarousel: shows one item of Data at a time, with arrows, page buttons and autoplay.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>
/// Shows the current item of Data through Template. Arrows move to the previous and next item,
/// page buttons to any item, and AutoPlay moves on every AutoPlayInterval milliseconds; with
/// LoopPages the last item is followed by the first.
/// </summary>
public class TelerikCarousel<TItem> : ComponentBase, IDisposable
{
    private int CurrentIndex;
    private Timer? AutoPlayTimer;

    #region Parameters
    [Parameter]
    public IEnumerable<TItem>? Data { get; set; }

    [Parameter]
    public RenderFragment<TItem>? Template { get; set; }

    [Parameter]
    public bool LoopPages { get; set; }

    /// <summary>
    /// Adds a button per item that moves to it.
    /// </summary>
    [Parameter]
    public bool Pageable { get; set; }

    [Parameter]
    public bool Arrows { get; set; }

    [Parameter]
    public string? Width { get; set; }

    [Parameter]
    public string? Height { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public bool AutoPlay { get; set; }

    [Parameter]
    public int AutoPlayInterval { get; set; }
    #endregion

    private List<TItem> Items => Data?.ToList() ?? new List<TItem>();

    #region Lifecycle
    protected override void OnParametersSet()
    {
        CurrentIndex = Math.Clamp(CurrentIndex, 0, Math.Max(0, Items.Count - 1));

        AutoPlayTimer?.Dispose();
        AutoPlayTimer = AutoPlay && AutoPlayInterval > 0
            ? new Timer(_ => InvokeAsync(AutoPlayNext), null, AutoPlayInterval, AutoPlayInterval)
            : null;
    }

    public void Dispose()
    {
        AutoPlayTimer?.Dispose();
    }
    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        List<TItem> items = Items;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"k-carousel {Class}");
        builder.AddAttribute(2, "style", $"position: relative; overflow: hidden; width: {Width}; height: {Height};");

        if (items.Count > 0)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "k-carousel-item");
            builder.AddContent(5, Template, items[CurrentIndex]);
            builder.CloseElement();
        }

        if (Arrows)
        {
            BuildButton(builder, 6, "k-carousel-prev", "Previous item", "‹", LoopPages || CurrentIndex > 0, CurrentIndex - 1);
            BuildButton(builder, 7, "k-carousel-next", "Next item", "›", LoopPages || CurrentIndex < items.Count - 1, CurrentIndex + 1);
        }

        if (Pageable)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "k-carousel-pager");
            for (int i = 0; i < items.Count; i++)
            {
                BuildButton(builder, 10, i == CurrentIndex ? "k-carousel-page k-selected" : "k-carousel-page", $"Item {i + 1}", "•", true, i);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    #region Private Methods
    private void BuildButton(RenderTreeBuilder builder, int sequence, string cssClass, string label, string text, bool enabled, int index)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "aria-label", label);
        builder.AddAttribute(4, "disabled", !enabled);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveTo(index)));
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Moves to index, wrapping round at either end.
    /// </summary>
    private void MoveTo(int index)
    {
        int count = Math.Max(1, Items.Count);
        CurrentIndex = (index % count + count) % count;
    }

    /// <summary>
    /// Without LoopPages, autoplay stops at the last item.
    /// </summary>
    private void AutoPlayNext()
    {
        if (LoopPages || CurrentIndex < Items.Count - 1)
        {
            MoveTo(CurrentIndex + 1);
            StateHasChanged();
        }
    }
    #endregion
}
