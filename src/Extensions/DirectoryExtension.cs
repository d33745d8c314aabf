using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;

namespace ABLEWeb.Extensions
{
    public static class DirectoryExtension
    {
        /// <summary>
        /// Gets the display name of a directory type. Every ABLE version uses the same names.
        /// </summary>
        public static string GetName(this DirectoryType type, ABLEVersion ableVersion)
        {
            return type switch
            {
                DirectoryType.Authority => "Authority Guidance",
                DirectoryType.Contact => "Contact Directory",
                DirectoryType.Safeguarding => "Safeguarding Help",
                _ => "National Guidance"
            };
        }
    }
}
