using System.Net.Http;

namespace ABLEWeb.HttpMessageHandlers
{
    /// <summary>
    /// Base of the handlers that turn a client's error responses into exceptions. It passes each
    /// request on unchanged, so a derived handler sees every response, failed or not.
    /// </summary>
    public abstract class ErrorResponseHttpMessageHandler : DelegatingHandler
    {
    }
}
