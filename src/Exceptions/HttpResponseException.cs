using System.Net;

namespace ABLEWeb.Exceptions
{
    /// <summary>
    /// A failed web API response; the message is the error text the API sent and is shown to users.
    /// </summary>
    public class HttpResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public HttpResponseException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
