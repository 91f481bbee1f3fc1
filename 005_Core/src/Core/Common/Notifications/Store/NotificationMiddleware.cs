/*
 * Redux middleware that intercepts the show, update and dismiss notification actions and passes
 * each to the notification manager. It returns the action without calling next, so these three
 * actions never reach the rest of the chain or the reducers. Every other action is passed on
 * unchanged.
 */
namespace Core.Common.Notifications.Store
{
    using System;

    using global::Redux;

    public class NotificationMiddleware<TState>
    {
        private readonly INotificationManager notificationManager;

        public NotificationMiddleware(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public Func<Dispatcher, Dispatcher> Dispatch(IStore<TState> store)
        {
            // The returned dispatcher wraps next. Returning the action instead of calling
            // next(action) is what stops the intercepted actions from going further.
            return next => new Dispatcher(action =>
            {
                switch (action)
                {
                    case ShowNotification showNotification:
                        this.ShowNotification(showNotification);
                        return action;

                    case UpdateNotification updateNotification:
                        this.UpdateNotification(updateNotification);
                        return action;

                    case DismissNotification dismissNotification:
                        this.DismissNotification(dismissNotification);
                        return action;

                    // Any action other than the three notification actions continues down the
                    // chain.
                    default:
                        return next(action);
                }
            });
        }

        private void ShowNotification(ShowNotification action)
        {
            this.notificationManager.ShowNotification(action.Notification);
        }

        private void UpdateNotification(UpdateNotification action)
        {
            this.notificationManager.UpdateNotification(action.Notification);
        }

        private void DismissNotification(DismissNotification action)
        {
            this.notificationManager.DismissNotification(action.NotificationId);
        }
    }
}
