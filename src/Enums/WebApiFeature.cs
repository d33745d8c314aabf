namespace ABLEWeb.Enums
{
    /// <summary>
    /// The product feature a web API request is made for; sent as the "feature" query value.
    /// </summary>
    public enum WebApiFeature
    {
        WebApp
    }
}
