/*
 * Shows, replaces and dismisses notifications; Update receives both the old notification and the
 * new one.
 */
using Core.Common.Notifications;

namespace Kazoo.Core.Presentation
{
    public interface INotificationPresenter
    {
        void Show(INotification notification);
        void Update(INotification oldNotification, INotification newNotification);
        void Dismiss(INotification notification);
    }
}
