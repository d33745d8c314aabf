namespace ABLEWeb.Models
{
    /// <summary>
    /// The body of every failed web API response.
    /// </summary>
    public class ApiErrorResponse
    {
        public string Error { get; set; }
    }
}
