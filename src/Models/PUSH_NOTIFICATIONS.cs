using ABLEWeb.Constants;

namespace ABLEWeb.Models
{
    /// <summary>
    /// An unread push notification, as each ABLE version describes it.
    /// </summary>
    public abstract class PushNotificationPreview
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string? Body { get; set; }
        public DateTime ProcessedTime { get; set; }

        /// <summary>
        /// The names of the roles the notification was sent to.
        /// </summary>
        public abstract IEnumerable<string> GetRoles();
    }

    /// <summary>
    /// An ABLE 4 push notification; its roles are a comma-separated payload value.
    /// </summary>
    public class ABLE4PushNotificationPreview : PushNotificationPreview
    {
        public IDictionary<string, string>? Payload { get; set; }

        public override IEnumerable<string> GetRoles()
        {
            return Payload is not null && Payload.TryGetValue(PushNotificationConstants.PayloadKeys.Roles, out string? roles)
                ? roles.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                : Enumerable.Empty<string>();
        }
    }

    /// <summary>
    /// Data Transfer Object (DTO) - Mark Push Notifications Read (to ABLE (v3/v4) Services).
    /// </summary>
    public class MarkPushNotificationsReadDto
    {
        /// <summary>  
        /// IDs of the notifications read.  
        /// </summary>  
        /// <value>The notification IDs.</value>  
        public IEnumerable<string> Ids { get; set; }
    }
}
