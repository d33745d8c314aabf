namespace ABLEWeb.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Gives the first value that is not null, empty or white space, trying them in order; an
        /// empty string when there is none.
        /// </summary>
        public static string ReturnStringOrFallback(params string?[] values)
        {
            return values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
        }
    }
}
