// Stand-in for Blazored.SessionStorage's ISessionStorageService: the browser's sessionStorage, values kept as JSON.
namespace Blazored.SessionStorage;

/// <summary>
/// Reads and writes the browser's sessionStorage; every value is stored as JSON.
/// </summary>
public interface ISessionStorageService
{
    ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// The stored value read back as T, or default when the key is not stored.
    /// </summary>
    ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default);

    ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes every key.
    /// </summary>
    ValueTask ClearAsync(CancellationToken cancellationToken = default);
}
