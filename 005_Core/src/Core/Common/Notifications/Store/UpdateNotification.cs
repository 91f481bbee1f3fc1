/*
 * Action carrying a new revision of a notification. Notification dispatches it whenever its
 * progress, message or buttons change.
 */
namespace Core.Common.Notifications.Store
{
    using global::Redux;

    public class UpdateNotification : IAction
    {
        public UpdateNotification(INotification notification) => this.Notification = notification;

        public INotification Notification { get; private set; }
    }
}
