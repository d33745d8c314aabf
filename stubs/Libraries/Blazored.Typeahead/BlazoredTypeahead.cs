// Stand-in for Blazored.Typeahead's BlazoredTypeahead: a text box that searches as the user types and picks one result.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

namespace Blazored.Typeahead;

/// <summary>
/// Shows the selected value through SelectedTemplate; clicking it opens a text box. Each keystroke
/// calls SearchMethod and lists up to MaximumSuggestions results through ResultTemplate; picking
/// one sets Value to ConvertMethod(result).
/// </summary>
public class BlazoredTypeahead<TItem, TValue> : ComponentBase
{
    private ElementReference Input;
    private bool Searching;
    private bool FocusInput;
    private string SearchText = string.Empty;
    private IEnumerable<TItem>? Suggestions;

    #region Parameters
    [Parameter]
    public Func<string, Task<IEnumerable<TItem>>> SearchMethod { get; set; } = default!;

    [Parameter]
    public Func<TItem, TValue> ConvertMethod { get; set; } = default!;

    /// <summary>
    /// Adds a button that lists the results for the current text, all of them when it is empty.
    /// </summary>
    [Parameter]
    public bool EnableDropDown { get; set; }

    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    /// <summary>
    /// Names the bound field, which is marked changed on the enclosing EditForm when a result is picked.
    /// </summary>
    [Parameter]
    public Expression<Func<TValue>>? ValueExpression { get; set; }

    [Parameter]
    public int MaximumSuggestions { get; set; } = 10;

    [Parameter]
    public RenderFragment<TItem>? ResultTemplate { get; set; }

    [Parameter]
    public RenderFragment<TValue>? SelectedTemplate { get; set; }

    /// <summary>
    /// Other attributes, such as placeholder and class, go on the text box and the selected value.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }

    [CascadingParameter]
    private EditContext? EditContext { get; set; }
    #endregion

    private bool HasValue => Value is not null && !(Value is string text && text.Length == 0);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "blazored-typeahead");

        if (HasValue && !Searching)
        {
            builder.OpenElement(2, "div");
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddAttribute(4, "tabindex", "0");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSearching));
            builder.AddContent(6, SelectedTemplate, Value!);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(7, "input");
            builder.AddMultipleAttributes(8, AdditionalAttributes);
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "autocomplete", "off");
            builder.AddAttribute(11, "value", SearchText);
            builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => SearchAsync(args.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, StopSearching));
            builder.AddElementReferenceCapture(14, reference => Input = reference);
            builder.CloseElement();
        }

        if (EnableDropDown)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "blazored-typeahead-toggle");
            builder.AddAttribute(18, "aria-label", "Show all");
            // Mouse down with its default prevented keeps the focus, and so the list, in the text box.
            builder.AddAttribute(19, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropDownAsync));
            builder.AddEventPreventDefaultAttribute(20, "onmousedown", true);
            builder.AddContent(21, "▾");
            builder.CloseElement();
        }

        if (Suggestions is not null)
        {
            builder.OpenElement(22, "ul");
            builder.AddAttribute(23, "class", "blazored-typeahead-results");
            foreach (TItem item in Suggestions)
            {
                builder.OpenElement(24, "li");
                // Picked on mouse down with its default prevented, so the text box's blur does not
                // remove the list before the pick lands.
                builder.AddAttribute(25, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(item)));
                builder.AddEventPreventDefaultAttribute(26, "onmousedown", true);
                builder.AddContent(27, ResultTemplate, item);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (FocusInput)
        {
            FocusInput = false;
            await Input.FocusAsync();
        }
    }

    #region Private Methods
    private void StartSearching()
    {
        Searching = true;
        FocusInput = true;
    }

    private void StopSearching()
    {
        Searching = false;
        Suggestions = null;
    }

    private async Task SearchAsync(string text)
    {
        SearchText = text;
        Searching = true;
        Suggestions = (await SearchMethod(text) ?? Enumerable.Empty<TItem>()).Take(MaximumSuggestions).ToList();
    }

    private async Task ToggleDropDownAsync()
    {
        if (Suggestions is not null)
        {
            StopSearching();
            return;
        }

        await SearchAsync(SearchText);
        FocusInput = true;
    }

    private async Task SelectAsync(TItem item)
    {
        Value = ConvertMethod(item);
        SearchText = string.Empty;
        StopSearching();

        await ValueChanged.InvokeAsync(Value);
        if (EditContext is not null && ValueExpression is not null)
        {
            EditContext.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
        }
    }
    #endregion
}
