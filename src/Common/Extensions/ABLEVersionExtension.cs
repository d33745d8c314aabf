using ABLEWeb.Common.Enums;

namespace ABLEWeb.Common.Extensions
{
    /// <summary>
    /// Which optional systems each ABLE version has; all three are ABLE 4 only.
    /// </summary>
    public static class ABLEVersionExtension
    {
        public static bool HasOrganisationHierarchySystem(this ABLEVersion ableVersion)
        {
            return ableVersion == ABLEVersion.ABLE4;
        }

        public static bool HasUnreadNotificationsSystem(this ABLEVersion ableVersion)
        {
            return ableVersion == ABLEVersion.ABLE4;
        }

        public static bool HasStories(this ABLEVersion ableVersion)
        {
            return ableVersion == ABLEVersion.ABLE4;
        }
    }
}
