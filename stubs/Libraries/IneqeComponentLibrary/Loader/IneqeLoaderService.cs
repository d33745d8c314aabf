// Stand-in for IneqeComponentLibrary's IneqeLoaderService: pages say through it when they are loading, and IneqeLoader shows its image meanwhile.
namespace IneqeComponentLibrary.Loader;

/// <summary>
/// Whether a page is loading; register one instance for the app so that IneqeLoader and the
/// pages share it.
/// </summary>
public class IneqeLoaderService
{
    internal bool Loading { get; private set; }

    /// <summary>
    /// Raised when Loading changes.
    /// </summary>
    internal event Action? LoadingChanged;

    public Task ShowLoader() => SetLoading(true);

    public Task HideLoader() => SetLoading(false);

    private Task SetLoading(bool loading)
    {
        if (Loading != loading)
        {
            Loading = loading;
            LoadingChanged?.Invoke();
        }

        return Task.CompletedTask;
    }
}
