/*
 * Reads unread push notification previews and marks notifications read through a dto, both with
 * optional cancellation.
 */
using ABLEWeb.Models;

namespace ABLEWeb.Services;

public interface IPushNotificationService
{
    Task MarkPushNotificationsReadAsync(MarkPushNotificationsReadDto dto, CancellationToken cancellationToken = default);
    Task<IEnumerable<PushNotificationPreview>> GetUnreadPushNotificationsAsync(CancellationToken cancellationToken = default);
}
