using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared.Components;

/// <summary>
/// Base of components whose text is shrunk to fit its box: each element listed in
/// TextFitElements is fitted after every render, by its id.
/// </summary>
public abstract class RequiresTextFit : ComponentBase
{
    /// <summary>
    /// An element to fit; Reference is captured when the element renders.
    /// </summary>
    public class TextFitElement
    {
        public string Id { get; set; }

        public ElementReference Reference { get; set; }
    }

    protected IList<TextFitElement> TextFitElements { get; } = new List<TextFitElement>();

    [Inject]
    private IJSHelperService JSHelperService { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        foreach (TextFitElement element in TextFitElements)
        {
            await JSHelperService.FitTextAsync(element.Id);
        }
    }
}
