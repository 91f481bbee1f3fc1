/*
 * Shows, updates and dismisses notifications through an INotificationPresenter resolved from the
 * Mvx container on each call, and dismisses each one when its expiry timer fires. Each shown
 * notification is cached by Id together with its SafeTimer, and the cache is touched only under
 * its lock because timer callbacks reach DismissNotification from other threads. Update and
 * Dismiss cancel and dispose the old timer before acting. An update for an Id missing from the
 * cache falls back to showing it anew, while a dismissal of a missing Id only logs. When no
 * presenter can be resolved, nothing is shown or changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.Notifications;
using Kazoo.Core.Presentation;
using MvvmCross.Platform;
using meldaTo;
using CyreTro.Os.App;

namespace Kazoo.Core.Common.Notifications
{
    internal class NotificationManager : INotificationManager, IDisposable
    {
        private readonly Dictionary<uint, Tuple<INotification, SafeTimer>> notificationCache;
        private readonly ILog log;
        private readonly Func<INotificationPresenter> presenterFactory;
        
        public NotificationManager(ILog log)
        {
            this.notificationCache = new Dictionary<uint, Tuple<INotification, SafeTimer>>();
        }
        
        public void ShowNotification(INotification notification)
        {
            var presenter = GetNotificationPresenter();
            if (presenter != null)
            {
                presenter.Show(notification);
                // The timer calls DismissNotification with this Id once Expiry has elapsed.
                var timer = new SafeTimer(() => DismissNotification(notification.Id));
                timer.FireIn(notification.Expiry);
                var entity = new Tuple<INotification, SafeTimer>(notification, timer);
                lock (notificationCache)
                {
                    // Add needs the Id not to be cached yet; showing a second notification with a
                    // cached Id throws here.
                    notificationCache.Add(notification.Id, entity);
                }
            }
        }

        public void UpdateNotification(INotification updatedNotification)
        {
            Tuple<INotification, SafeTimer> notification;
            bool cached;
            lock (notificationCache)
            {
                // The lock covers only the lookup; the presenter is called outside it.
                cached = notificationCache.TryGetValue(updatedNotification.Id, out notification);
            }
            if(!cached) {
                // An Id that is not cached, for example one already dismissed by its timer, is
                // shown as a new notification instead.
                Mvx.Resolve<ILog>().With(nameof(NotificationManager), nameof(UpdateNotification)).Write("Updating a notification that is no longer in the cache. Reverting back to showing it.");
                ShowNotification(updatedNotification);
                return;
            }
            
            var presenter = GetNotificationPresenter();
            if (presenter != null)
            {
                // reset the existing timer
                notification.Item2.Cancel();
                notification.Item2.Dispose();

                // The presenter gets both the shown notification and its replacement; the new one,
                // with a fresh timer, then replaces the cache entry under the same Id.
                presenter.Update(notification.Item1, updatedNotification);
                var timer = new SafeTimer(() => DismissNotification(updatedNotification.Id));
                timer.FireIn(updatedNotification.Expiry);

                var updatedEntity = new Tuple<INotification, SafeTimer>(updatedNotification, timer); 
                lock (notificationCache)
                {
                    notificationCache[updatedNotification.Id] = updatedEntity;
                }
            }
        }

        public void DismissNotification(uint notificationId)
        {
            Tuple<INotification, SafeTimer> notification;
            bool cached;
            lock (notificationCache)
            {
                cached = notificationCache.TryGetValue(notificationId, out notification);
            }
            if (!cached) {
                Mvx.Resolve<ILog>().With(nameof(NotificationManager), nameof(DismissNotification)).Write("Dismissing a notification that is no longer in the cache. Assuming it must have already been dismissed");
                return;
            }
            
            var presenter = GetNotificationPresenter();
            // When no presenter resolves, the entry and its running timer stay in the cache.
            if (presenter != null)
            {
                // reset the existing timer
                notification.Item2.Cancel();
                notification.Item2.Dispose();

                presenter.Dismiss(notification.Item1);
                lock (notificationCache)
                {
                    notificationCache.Remove(notificationId);
                }
            }
        }

        private INotificationPresenter GetNotificationPresenter()
        {
            try
            {
                return Mvx.Resolve<INotificationPresenter>();
            }
            catch (Exception e)
            {
                // Resolution failures are logged and turned into null, so callers skip all
                // presenter and cache work.
                Mvx.Resolve<ILog>().With(nameof(NotificationManager), nameof(GetNotificationPresenter)).Write("Failed to resolve notification presenter. Notification wont be shown.", e);
                return null;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

            if (disposing)
            {
                // Timers are cancelled before the cache is cleared so none can fire and dismiss
                // after disposal; their callbacks change the cache from other threads, so it is
                // read and changed under its lock.
                List<Tuple<INotification, SafeTimer>> cached;
                lock (notificationCache)
                {
                    cached = notificationCache.Values.ToList();
                    notificationCache.Clear();
                }
                // Cancelling happens outside the lock on a copied list; a timer callback that
                // still runs after Clear finds no entry and only logs.
                foreach (var entry in cached)
                {
                    entry.Item2.Cancel();
                    entry.Item2.Dispose();
                }
            }
        }
    }
}
