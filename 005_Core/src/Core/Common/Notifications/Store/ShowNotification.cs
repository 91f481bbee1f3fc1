/*
 * Action asking the middleware to have the notification manager show a notification.
 */
namespace Core.Common.Notifications.Store
{
    using global::Redux;

    public class ShowNotification : IAction
    {
        public ShowNotification(INotification notification) => this.Notification = notification;

        public INotification Notification { get; private set; }
    }
}
