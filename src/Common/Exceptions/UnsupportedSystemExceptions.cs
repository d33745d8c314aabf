using ABLEWeb.Common.Enums;

namespace ABLEWeb.Common.Exceptions
{
    /// <summary>
    /// Thrown when an ABLE version lacks the system a call needs.
    /// </summary>
    public class ABLESystemUnsupportedException : Exception
    {
        public ABLESystemUnsupportedException(ABLEVersion ableVersion, string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when an ABLE version has no organisation hierarchy.
    /// </summary>
    public class HierarchySystemUnsupportedException : Exception
    {
        public HierarchySystemUnsupportedException(ABLEVersion ableVersion) : base($"{ableVersion} does not support the organisation hierarchy system.")
        {
        }
    }

    /// <summary>
    /// Thrown when an ABLE version has no unread notifications system.
    /// </summary>
    public class UnreadNotificationsSystemNotSupportedException : Exception
    {
        public UnreadNotificationsSystemNotSupportedException(ABLEVersion ableVersion) : base($"{ableVersion} does not support the unread notifications system.")
        {
        }
    }
}
