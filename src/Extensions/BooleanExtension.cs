namespace ABLEWeb.Extensions
{
    public static class BooleanExtension
    {
        /// <summary>
        /// Gives "Yes" for true and "No" for false.
        /// </summary>
        public static string ToUserFriendlyString(this bool value)
        {
            return value ? "Yes" : "No";
        }
    }
}
