using ABLEWeb.Enums;

namespace ABLEWeb.Extensions
{
    public static class CountryExtension
    {
        /// <summary>
        /// Gets the title of the local and national guidance directories in the wording the country
        /// uses for its local authorities.
        /// </summary>
        public static string GetGuidanceDirectoriesTitle(this Country country)
        {
            return country switch
            {
                Country.Scotland => "Council & National Guidance",
                Country.NI => "Education Authority & National Guidance",
                _ => "Local Authority & National Guidance"
            };
        }
    }
}
