/*
 * Puts NotificationMiddleware in front of a Redux store whose reducer appends each action to a
 * list, with RecordingManager as the notification manager. Show, update and dismiss actions go to
 * the manager and never reach the reducer, so the state lists only other actions. A notification
 * built with a store getter dispatches its progress updates through that store, and the manager
 * records each update as a new notification.
 */
using System.Collections.Generic;
using Core.Common.Notifications;
using Core.Common.Notifications.Store;
using Redux;
using Xunit;

namespace Kazoo.Tests
{
    public class NotificationTests
    {
        class RecordingManager : INotificationManager
        {
            public readonly List<string> Calls = new List<string>();
            public readonly List<INotification> Notifications = new List<INotification>();

            public void ShowNotification(INotification notification)
            {
                // Calls records "kind id" strings, and Notifications keeps every notification
                // passed in, so updates appear as new entries.
                Calls.Add("show " + notification.Id);
                Notifications.Add(notification);
            }

            public void UpdateNotification(INotification updatedNotification)
            {
                Calls.Add("update " + updatedNotification.Id);
                Notifications.Add(updatedNotification);
            }

            /// <summary>
            /// Dismiss passes only the id, so nothing is added to Notifications.
            /// </summary>
            public void DismissNotification(uint notificationId) => Calls.Add("dismiss " + notificationId);
        }

        class Other : IAction
        {
        }

        static (Store<List<IAction>>, RecordingManager) StoreWithNotifications()
        {
            var manager = new RecordingManager();
            // Copies the list before appending, so each state is a new list of every action that
            // reached the reducer.
            Reducer<List<IAction>> reducer = (state, action) => new List<IAction>(state) { action };
            // The middleware's Dispatch sees each action before the reducer and decides whether it
            // continues.
            var store = new Store<List<IAction>>(reducer, new List<IAction>(), new NotificationMiddleware<List<IAction>>(manager).Dispatch);
            return (store, manager);
        }

        [Fact]
        public void ShowUpdateAndDismissGoToTheManagerAndStopBeforeTheReducer()
        {
            var (store, manager) = StoreWithNotifications();
            // The store getter is how the notification later dispatches its own updates.
            var notification = new NotificationBuilder(this, "hello", () => store).Build();
            var other = new Other();

            store.Dispatch(new ShowNotification(notification));
            store.Dispatch(new UpdateNotification(notification));
            store.Dispatch(new DismissNotification(notification));
            store.Dispatch(other);

            var id = notification.Id;
            Assert.Equal(new[] { $"show {id}", $"update {id}", $"dismiss {id}" }, manager.Calls);
            // Only other reached the reducer; the three notification actions stopped at the
            // middleware.
            Assert.Equal(new IAction[] { other }, store.GetState());
        }

        [Fact]
        public void ProgressUpdateDispatchesTheNextRevisionThroughTheStore()
        {
            var (store, manager) = StoreWithNotifications();
            var notification = new NotificationBuilder(this, "downloading", () => store, options: ENotificationOptions.Updatable)
                .SetInitialProgressPercentage(0)
                .Build();

            // UpdateProgress leaves this notification unchanged, with revision 1, progress 0 and
            // the old message. It dispatches a copy with revision 2, progress 40 and the new
            // message, which the middleware hands to UpdateNotification.
            notification.UpdateProgress(40, "still downloading");

            var updated = Assert.Single(manager.Notifications);
            Assert.Equal($"update {notification.Id}", Assert.Single(manager.Calls));
            Assert.Equal((notification.Id, 2, 40, "still downloading"), (updated.Id, updated.Revision, updated.ProgressPercentage, updated.Message));
            Assert.Equal((1, 0, "downloading"), (notification.Revision, notification.ProgressPercentage, notification.Message));
        }
    }
}
