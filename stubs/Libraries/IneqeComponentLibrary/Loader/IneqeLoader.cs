// Stand-in for IneqeComponentLibrary's IneqeLoader: covers the app with an image while IneqeLoaderService says a page is loading.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IneqeComponentLibrary.Loader;

/// <summary>
/// Renders its child content, and over it, while a page is loading, a cover of BackgroundColor
/// with the image at ImagePath in the middle.
/// </summary>
public class IneqeLoader : ComponentBase
{
    [Parameter]
    public string? ImagePath { get; set; }

    [Parameter]
    public RGB? BackgroundColor { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent);
        // The cover follows the service on its own, so showing or hiding it does not re-render the
        // app beneath.
        builder.OpenComponent<IneqeLoaderCover>(1);
        builder.AddAttribute(2, nameof(IneqeLoaderCover.ImagePath), ImagePath);
        builder.AddAttribute(3, nameof(IneqeLoaderCover.BackgroundColor), BackgroundColor);
        builder.CloseComponent();
    }
}

/// <summary>
/// IneqeLoader's cover, drawn while the service says a page is loading.
/// </summary>
internal sealed class IneqeLoaderCover : ComponentBase, IDisposable
{
    [Inject]
    private IneqeLoaderService LoaderService { get; set; } = default!;

    [Parameter]
    public string? ImagePath { get; set; }

    [Parameter]
    public RGB? BackgroundColor { get; set; }

    protected override void OnInitialized()
    {
        LoaderService.LoadingChanged += HandleLoadingChanged;
    }

    public void Dispose()
    {
        LoaderService.LoadingChanged -= HandleLoadingChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!LoaderService.Loading)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ineqe-loader");
        builder.AddAttribute(2, "style", $"position: fixed; inset: 0; z-index: 2000; display: flex; align-items: center; justify-content: center; background-color: {BackgroundColor};");
        builder.OpenElement(3, "img");
        builder.AddAttribute(4, "src", ImagePath);
        builder.AddAttribute(5, "alt", "Loading");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void HandleLoadingChanged()
    {
        _ = InvokeAsync(StateHasChanged);
    }
}
