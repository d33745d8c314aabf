/*
 * Manages a user's login state in browser session storage and the Web API calls that change it.
 * Login and registration post to the API with an app-users key fetched from
 * IAzureFunctionsService, then the private LogInAsync stores the tokens, the ABLEVersion and one
 * entry per public User property. Later calls such as DeleteAccountAsync and RefreshAsync read
 * those entries back and build an authenticated client from the stored access token.
 * GetABLEVersionAsync is one of those reads, and it needs the tokens key to exist. Cancellation is
 * checked before each step, and once it is requested those checks put null or default values in
 * place of the work instead of throwing.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Exceptions;
using ABLEWeb.Extensions;
using ABLEWeb.Helpers;
using ABLEWeb.Models;
using Blazored.SessionStorage;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Reflection;

namespace ABLEWeb.Services;

public class AuthService : IAuthService {
    /// <summary>
    /// Session key for the AuthTokens pair; LoggedInAsync treats its mere presence as being logged
    /// in.
    /// </summary>
    private const string TokensStorageKey = "tokens";
    /// <summary>
    /// Key for the ABLEVersion chosen at login, which selects the named HttpClient for later
    /// authenticated calls.
    /// </summary>
    private const string ABLEVersionStorageKey = "able-version";

    private readonly IHttpClientFactory HttpClientFactory;
    private readonly IAzureFunctionsService FunctionsService;
    private readonly ISessionStorageService SessionStorageService;

    public AuthService(IHttpClientFactory httpClientFactory, IAzureFunctionsService functionsService, ISessionStorageService sessionStorageService) {
        HttpClientFactory = httpClientFactory;
        FunctionsService = functionsService;
        SessionStorageService = sessionStorageService;
    }

    /// <summary>
    /// Deletes the current user through the Web API by the stored Id claim and clears session
    /// storage only when the API answers with a success status.
    /// </summary>
    public async Task DeleteAccountAsync(CancellationToken cancellationToken = default) {
        AuthTokens authTokens = await GetTokensAsync(cancellationToken);

        if (cancellationToken.IsCancellationRequested is false) {
            // A default token value means nothing was stored, so the call stops with
            // NoLoginException before any request is made.
            if (authTokens.Equals(default(AuthTokens))) {
                throw new NoLoginException();
            }
        }

        ABLEVersion ableVersion = cancellationToken.IsCancellationRequested
            ? default
            : await GetABLEVersionAsync(cancellationToken);

        string? id = cancellationToken.IsCancellationRequested ? default : await this.GetClaimAsync(x => x.Id, cancellationToken);

        // The client name comes from the stored version, so a login made under one version keeps
        // using that version's API.
        string clientName = HttpClientMetadata.WebApi.GetName(ableVersion);
        HttpClient? httpClient = cancellationToken.IsCancellationRequested ? null : HttpClientFactory.CreateAuthenticatedClient(clientName, HttpClientMetadata.WebApi.AuthorizationScheme, authTokens.AccessToken);
        HttpResponseMessage response = cancellationToken.IsCancellationRequested ? default! : await httpClient!.DeleteAsync($"appuser/deleteappuser/{id}");

        if (cancellationToken.IsCancellationRequested is false) {
            if (response.IsSuccessStatusCode) {
                // If the delete fails, nothing is cleared and the stored tokens remain.
                await LogOutAsync();
            }
        }
    }

    /// <summary>
    /// Creates an account, then logs the new user straight in from the LoginSuccessDto the API
    /// returns, so no separate login call is needed.
    /// </summary>
    public async Task RegisterAsync(RegistrationDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default) {
        string clientName = HttpClientMetadata.WebApi.GetName(ableVersion);
        HttpClient httpClient = HttpClientFactory.CreateClient(clientName);

        // The key is requested from the functions service on every call and sent as a query-string
        // parameter.
        string apiKey = await FunctionsService.GetAppUsersApiKeyAsync(ableVersion);

        HttpRequestMessage request = cancellationToken.IsCancellationRequested ? null! : new(HttpMethod.Post, $"appuser/createappuser?apiKey={apiKey}");
        request.Content = cancellationToken.IsCancellationRequested ? null : JsonContent.Create(details);

        HttpResponseMessage response = cancellationToken.IsCancellationRequested ? null! : await httpClient.SendAsync(request, cancellationToken);
        LoginSuccessDto loginDetails = cancellationToken.IsCancellationRequested ? null! : await response.Content.ReadFromJsonAsync<LoginSuccessDto>(options: null, cancellationToken);

        if (cancellationToken.IsCancellationRequested is false) {
            await LogInAsync(loginDetails, ableVersion, cancellationToken);
        }
    }

    /// <summary>
    /// Posts the credentials to the login endpoint and passes the returned LoginSuccessDto to the
    /// private overload, which writes the session entries.
    /// </summary>
    public async Task LogInAsync(LoginAttemptDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default) {
        string clientName = HttpClientMetadata.WebApi.GetName(ableVersion);
        HttpClient httpClient = HttpClientFactory.CreateClient(clientName!);

        string apiKey = await FunctionsService.GetAppUsersApiKeyAsync(ableVersion);

        HttpRequestMessage request = cancellationToken.IsCancellationRequested ? null! : new(HttpMethod.Post, $"appuser/login?apiKey={apiKey}");
        request.Content = cancellationToken.IsCancellationRequested ? null : JsonContent.Create(details);

        HttpResponseMessage response = cancellationToken.IsCancellationRequested ? null! : await httpClient.SendAsync(request, cancellationToken)!;
        LoginSuccessDto loginDetails = cancellationToken.IsCancellationRequested ? null! : await response.Content.ReadFromJsonAsync<LoginSuccessDto>(options: null, cancellationToken);

        if (cancellationToken.IsCancellationRequested is false) {
            // This resolves to the private overload because loginDetails is a LoginSuccessDto, not
            // a LoginAttemptDto.
            await LogInAsync(loginDetails, ableVersion, cancellationToken);
        }
    }

    /// <summary>
    /// Writes the session state the rest of the class reads: the token pair, the version and the
    /// user's claims.
    /// </summary>
    private async Task LogInAsync(LoginSuccessDto loginData, ABLEVersion ableVersion, CancellationToken cancellationToken = default) {
        AuthTokens tokens = new(loginData.AccessToken, loginData.RefreshToken);
        if (cancellationToken.IsCancellationRequested is false) {
            List<ValueTask> tasks = new() {
                SessionStorageService.SetItemAsync(TokensStorageKey, tokens),
                SessionStorageService.SetItemAsync(ABLEVersionStorageKey, ableVersion)
            };

            // GetType gives the runtime type, so public instance properties declared on a subtype
            // are stored too.
            var properties = loginData.User.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo property in properties) {
                // Property Id, for example, is stored under userId, the same key that
                // GetClaimAsync(x => x.Id) reads.
                string name = GetClaimName(property.Name);
                object value = property.GetValue(loginData.User)!;

                // Each write starts at once and all are awaited together below, so the order in
                // which they finish is not fixed.
                var task = SessionStorageService.SetItemAsync(name, value);
                tasks.Add(task);
            }

            await tasks.WhenAll();
        }
    }

    /// <summary>
    /// True when the tokens key exists, whatever value it holds.
    /// </summary>
    public async Task<bool> LoggedInAsync(CancellationToken cancellationToken) {
        return await SessionStorageService.ContainKeyAsync(TokensStorageKey, cancellationToken);
    }

    /// <summary>
    /// Clears every key in session storage, including keys this class never wrote.
    /// </summary>
    public async Task LogOutAsync(CancellationToken cancellationToken = default) {
        await SessionStorageService.ClearAsync(cancellationToken);
    }

    /// <summary>
    /// Replaces the stored token pair: the current access token authenticates the request and the
    /// current refresh token goes in the refresh header.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default) {
        AuthTokens currentTokens = await GetTokensAsync(cancellationToken);

        if (cancellationToken.IsCancellationRequested is false) {
            if (currentTokens.Equals(default(AuthTokens))) {
                throw new NoLoginException();
            }
        }

        ABLEVersion ableVersion = cancellationToken.IsCancellationRequested ? default : await GetABLEVersionAsync(cancellationToken);

        string clientName = HttpClientMetadata.WebApi.GetName(ableVersion);
        HttpClient httpClient = cancellationToken.IsCancellationRequested ? null! : HttpClientFactory.CreateAuthenticatedClient(clientName!, HttpClientMetadata.WebApi.AuthorizationScheme, currentTokens.AccessToken);

        string apiKey = await FunctionsService.GetAppUsersApiKeyAsync(ableVersion);
        // Dropping a leading slash keeps the path relative, so it resolves under the named
        // client's base address instead of replacing its path.
        string uri = HttpClientMetadata.WebApi.RefreshTokens.EndpointPath.TrimStart('/');

        var request = cancellationToken.IsCancellationRequested ? null : new HttpRequestMessage(HttpMethod.Get, $"{uri}?apiKey={apiKey}");
        if (cancellationToken.IsCancellationRequested is false) {
            request!.Headers.Add(HttpClientMetadata.WebApi.RefreshTokens.TokenHeader, currentTokens.RefreshToken);
        }

        HttpResponseMessage response = cancellationToken.IsCancellationRequested ? null! : await httpClient!.SendAsync(request!, cancellationToken)!;
        if (cancellationToken.IsCancellationRequested is false) {
            // The new tokens come back in the X-Refresh-Token and Authorization response headers;
            // First throws if either is absent. The browser gives custom header names in lower case.
            string newRefreshToken = response.Headers.First(x => x.Key.Equals(HttpClientMetadata.WebApi.RefreshTokens.TokenHeader, StringComparison.OrdinalIgnoreCase)).Value.First();
            // Every case-insensitive occurrence of the scheme text is removed from the
            // Authorization value; whatever is left, including any surrounding whitespace, becomes
            // the access token.
            string newAccessToken = response.Headers.First(x => x.Key == "Authorization").Value.First().Replace(HttpClientMetadata.WebApi.AuthorizationScheme, string.Empty, StringComparison.OrdinalIgnoreCase);

            // Only the tokens entry is replaced; the version and claim entries written at login
            // stay as they were.
            await SessionStorageService.SetItemAsync(TokensStorageKey, new AuthTokens(newAccessToken, newRefreshToken));
        }

    }

    /// <summary>
    /// Starts a password reset with an unauthenticated client and no API key; the version only
    /// chooses which API receives the request.
    /// </summary>
    public async Task BeginResetPasswordAsync(BeginResetPasswordDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default) {
        string clientName = HttpClientMetadata.WebApi.GetName(ableVersion);
        HttpClient httpClient = HttpClientFactory.CreateClient(clientName!);

        HttpRequestMessage request = cancellationToken.IsCancellationRequested ? null! : new(HttpMethod.Post, "resetpassword/apps/request");
        request.Content = cancellationToken.IsCancellationRequested ? null : JsonContent.Create(details);

        if (cancellationToken.IsCancellationRequested is false) {
            // The response is discarded; a failed status reaches the caller as the
            // HttpResponseException that the client's handler throws.
            _ = await httpClient.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Posts the reset details to the resetpassword endpoint, unauthenticated like
    /// BeginResetPasswordAsync.
    /// </summary>
    public async Task ExecuteResetPasswordAsync(ExecuteResetPasswordDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default) {
        string clientName = HttpClientMetadata.WebApi.GetName(ableVersion);
        HttpClient httpClient = HttpClientFactory.CreateClient(clientName!);

        HttpRequestMessage request = cancellationToken.IsCancellationRequested ? null! : new(HttpMethod.Post, "resetpassword");
        request.Content = cancellationToken.IsCancellationRequested ? null : JsonContent.Create(details);

        if (cancellationToken.IsCancellationRequested is false) {
            _ = await httpClient.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Writes one claim entry in session storage only, with no API call; for example, x =&gt; x.Id
    /// writes userId.
    /// </summary>
    public async Task SetClaimAsync<T>(Expression<Func<User, T>> claim, T value, CancellationToken cancellationToken = default) {
        string name = GetClaimName(claim);
        if (cancellationToken.IsCancellationRequested is false) {
            await SessionStorageService.SetItemAsync(name, value);
        }
    }

    public async Task<T?> GetClaimAsync<T>(Expression<Func<User, T>> claim, CancellationToken cancellationToken = default) {
        string name = GetClaimName(claim);
        return cancellationToken.IsCancellationRequested ? default : await SessionStorageService.GetItemAsync<T>(name, cancellationToken);
    }

    /// <summary>
    /// The member name taken from the expression must equal the User property name, or the key will
    /// not match the one LogInAsync wrote.
    /// </summary>
    private string GetClaimName<T>(Expression<Func<User, T>> claim) {
        string claimName = claim.GetMemberName();

        return GetClaimName(claimName);
    }

    private string GetClaimName(string claim) {
        return $"user{claim}";
    }

    /// <summary>
    /// Reads the version saved at login, but throws NoLoginException when no tokens are stored,
    /// even if a version entry exists.
    /// </summary>
    public async Task<ABLEVersion> GetABLEVersionAsync(CancellationToken cancellationToken = default) {
        if (await LoggedInAsync(cancellationToken)) {
            return await SessionStorageService.GetItemAsync<ABLEVersion>(ABLEVersionStorageKey, cancellationToken);
        }

        throw new NoLoginException();
    }

    /// <summary>
    /// Returns the stored pair as it is; callers compare it with default to detect a missing login.
    /// </summary>
    public async Task<AuthTokens> GetTokensAsync(CancellationToken cancellationToken = default) {
        return await  SessionStorageService.GetItemAsync<AuthTokens>(TokensStorageKey, cancellationToken)!;
    }
}
