/*
 * Shows, updates and dismisses notifications; dismissing one needs only its uint Id.
 */
namespace Core.Common.Notifications
{
    public interface INotificationManager
    {
        void ShowNotification(INotification notification);

        void UpdateNotification(INotification updatedNotification);

        void DismissNotification(uint notificationId);
    }
}
