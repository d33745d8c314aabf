namespace ABLEWeb.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parses the enum member name ignoring case, e.g. "youtube" gives YouTube; throws when no
        /// member has the name.
        /// </summary>
        public static T ParseCaseInsensitive<T>(string value) where T : struct, Enum
        {
            return Enum.Parse<T>(value, true);
        }
    }
}
