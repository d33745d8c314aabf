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
            // Only names are taken; Enum.Parse alone would also take a number such as "7".
            if (!Enum.GetNames<T>().Contains(value, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"No {typeof(T).Name} is named \"{value}\".", nameof(value));
            }
            return Enum.Parse<T>(value, true);
        }
    }
}
