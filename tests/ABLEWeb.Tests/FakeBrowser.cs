using System.Text.Json;
using Microsoft.JSInterop;

namespace ABLEWeb.Tests;

/// <summary>
/// The browser side of the tests: sessionStorage and localStorage kept in dictionaries, every
/// other JS call recorded and answered with the default value. A module import answers this same
/// recorder, so the module's calls are recorded too.
/// </summary>
public sealed class FakeBrowser : IJSRuntime, IJSObjectReference
{
    public Dictionary<string, string> SessionStorage { get; } = new();
    public Dictionary<string, string> LocalStorage { get; } = new();
    private readonly List<(string Identifier, object?[] Args)> calls = new();

    /// <summary>
    /// The JS calls so far, copied: the app's background work may add more while a test reads them.
    /// </summary>
    public (string Identifier, object?[] Args)[] Calls
    {
        get
        {
            lock (calls)
            {
                return calls.ToArray();
            }
        }
    }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        args ??= Array.Empty<object?>();
        lock (calls)
        {
            calls.Add((identifier, args));
        }

        string[] parts = identifier.Split('.');
        Dictionary<string, string>? store = parts[0] switch
        {
            "sessionStorage" => SessionStorage,
            "localStorage" => LocalStorage,
            _ => null,
        };
        if (identifier == "import")
        {
            return ValueTask.FromResult((TValue)(object)this);
        }

        if (store is null || parts.Length < 2)
        {
            return ValueTask.FromResult(default(TValue)!);
        }

        lock (store)
        {
            object? result = parts[1] switch
            {
                "getItem" => store.GetValueOrDefault((string)args[0]!),
                "setItem" => store[(string)args[0]!] = (string)args[1]!,
                "removeItem" => store.Remove((string)args[0]!),
                "hasOwnProperty" => store.ContainsKey((string)args[0]!),
                "clear" => Clear(store),
                _ => null,
            };

            return ValueTask.FromResult(result is TValue value ? value : default!);
        }
    }

    /// <summary>
    /// The value stored under a session key, read as the app wrote it (JSON).
    /// </summary>
    public T? Session<T>(string key)
    {
        lock (SessionStorage)
        {
            return SessionStorage.TryGetValue(key, out string? json) ? JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web)) : default;
        }
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    public bool Called(string identifier) => Calls.Any(x => x.Identifier == identifier);

    private static object? Clear(Dictionary<string, string> store)
    {
        store.Clear();
        return null;
    }
}
