// Stand-in for Blazored.SessionStorage's service: calls the browser's own sessionStorage functions through IJSRuntime.
using Microsoft.JSInterop;
using System.Text.Json;

namespace Blazored.SessionStorage;

/// <summary>
/// Keeps values in sessionStorage as JSON text, with the web defaults (camelCase names,
/// case-insensitive reading).
/// </summary>
internal sealed class SessionStorageService : ISessionStorageService
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    private readonly IJSRuntime JSRuntime;

    public SessionStorageService(IJSRuntime jsRuntime)
    {
        JSRuntime = jsRuntime;
    }

    public async ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default)
    {
        return await JSRuntime.InvokeAsync<string?>("sessionStorage.getItem", cancellationToken, key) is not null;
    }

    public async ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        string? json = await JSRuntime.InvokeAsync<string?>("sessionStorage.getItem", cancellationToken, key);

        return json is null ? default : JsonSerializer.Deserialize<T>(json, SerializerOptions);
    }

    public async ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
    {
        // Blazored.SessionStorage rejects an empty key and raises its Changing and Changed events;
        // this stub passes any key straight to setItem and raises no events.
        await JSRuntime.InvokeVoidAsync("sessionStorage.setItem", cancellationToken, key, JsonSerializer.Serialize(data, SerializerOptions));
    }

    public async ValueTask ClearAsync(CancellationToken cancellationToken = default)
    {
        await JSRuntime.InvokeVoidAsync("sessionStorage.clear", cancellationToken);
    }
}
