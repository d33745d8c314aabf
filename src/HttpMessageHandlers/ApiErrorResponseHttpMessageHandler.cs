using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ABLEWeb.Exceptions;
using ABLEWeb.Models;
using ABLEWeb.Services;

namespace ABLEWeb.HttpMessageHandlers
{
    public class ApiErrorResponseHttpMessageHandler : ErrorResponseHttpMessageHandler
    {
        private readonly IAuthService AuthService;

        public ApiErrorResponseHttpMessageHandler(IAuthService authService)
        {
            AuthService = authService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            // A 401 from the refresh endpoint itself is not retried, so a failed refresh cannot
            // start another refresh.
            if (!cancellationToken.IsCancellationRequested
                && !request.RequestUri.AbsolutePath.Equals(HttpClientMetadata.WebApi.RefreshTokens.EndpointPath, StringComparison.OrdinalIgnoreCase)
                && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response = await RefreshUserSessionAsync(request, response, cancellationToken);
            }

            // Once cancellation is requested a failed response is returned as is, not thrown.
            if (!cancellationToken.IsCancellationRequested && !response.IsSuccessStatusCode)
            {
                throw await CreateExceptionFromBadResponseAsync(response, cancellationToken);
            }

            return response;
        }

        private async Task<HttpResponseMessage> RefreshUserSessionAsync(HttpRequestMessage request, HttpResponseMessage response, CancellationToken cancellationToken)
        {
            // When no user is signed in the 401 passes through unchanged and becomes an error
            // below.
            if (await AuthService.LoggedInAsync(cancellationToken))
            {
                await AuthService.RefreshAsync(cancellationToken);

                // Sends the same request object a second time, now with the refreshed access token;
                // the retried response replaces the 401, which is released, and goes through the
                // error check that follows.
                request.Headers.Authorization = new AuthenticationHeaderValue(HttpClientMetadata.WebApi.AuthorizationScheme, (await AuthService.GetTokensAsync(cancellationToken)).AccessToken);
                response.Dispose();
                response = await base.SendAsync(request, cancellationToken);
            }

            return response;
        }

        private async Task<HttpResponseException> CreateExceptionFromBadResponseAsync(HttpResponseMessage response, CancellationToken cancellationToken = default)
        {
            // A JSON error body in ApiErrorResponse form gives its Error text as the exception
            // message; an empty or non-JSON body, such as a plain 401 or a server's error page,
            // gives the status's reason phrase.
            ApiErrorResponse? apiError = null;
            try
            {
                apiError = await response.Content.ReadFromJsonAsync<ApiErrorResponse>(cancellationToken);
            }
            catch (JsonException)
            {
            }

            return new HttpResponseException(response.StatusCode, apiError?.Error ?? response.ReasonPhrase ?? response.StatusCode.ToString());
        }
    }
}
