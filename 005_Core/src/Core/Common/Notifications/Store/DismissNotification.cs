/*
 * Action that asks the notification middleware to dismiss a notification by id. The INotification
 * overload just takes that notification's Id.
 */
namespace Core.Common.Notifications.Store
{
    using global::Redux;

    public class DismissNotification : IAction
    {
        public DismissNotification(INotification notification) : this(notification.Id) { }

        public DismissNotification(uint notificationId) => this.NotificationId = notificationId;

        public uint NotificationId { get; private set; }
    }
}
