/*
 * Calls the Azure Functions endpoints through one named HttpClient to get two things: a
 * configuration profile for the current domain, cached for the browser session, and API keys
 * looked up by version and name.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Common.Models;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;

namespace ABLEWeb.Services;

public class AzureFunctionsService : IAzureFunctionsService {
    private readonly IHttpClientFactory HttpClientFactory;
    private readonly ISessionStorageService SessionStorageService;
    private readonly NavigationManager NavigationManager;

    public AzureFunctionsService(IHttpClientFactory httpClientFactory, ISessionStorageService sessionStorageService, NavigationManager navigationManager) {
        HttpClientFactory = httpClientFactory;
        SessionStorageService = sessionStorageService;
        NavigationManager = navigationManager;
    }

    /// <summary>
    /// The host of the app's base URI is URL-encoded and sent as the domain; the first result is
    /// stored under cfg, and later calls in the session return it without a request.
    /// </summary>
    public async Task<DomainConfigurationProfile> GetDomainConfigurationAsync() {
        var uri = new Uri(NavigationManager.BaseUri, UriKind.Absolute);
        string domain = System.Net.WebUtility.UrlEncode(uri.Host);

        string storageKey = "cfg";
        if (await SessionStorageService.ContainKeyAsync(storageKey)) {
            return await SessionStorageService.GetItemAsync<DomainConfigurationProfile>(storageKey)!;
        }

        DomainConfigurationProfile configuration = await HttpClientFactory.CreateClient(HttpClientMetadata.AzureFunctions.Name).GetFromJsonAsync<DomainConfigurationProfile>($"configuration/domains?domain={domain}")!;
        await SessionStorageService.SetItemAsync(storageKey, configuration);

        return configuration;
    }

    public async Task<string> GetAppUsersApiKeyAsync(ABLEVersion ableVersion) {
        return await GetKeyAsync(ableVersion, "AppUsers");
    }

    private async Task<string> GetKeyAsync(ABLEVersion ableVersion, string keyName) {
        // The enum is formatted by its name, giving paths such as <version name>/keys/AppUsers;
        // nothing is cached, so each call makes a request.
        return await HttpClientFactory.CreateClient(HttpClientMetadata.AzureFunctions.Name).GetStringAsync($"{ableVersion}/keys/{keyName}")!;
    }
}
