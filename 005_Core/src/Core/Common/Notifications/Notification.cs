namespace Core.Common.Notifications
{
    using System;
    using System.Collections.Generic;

    using global::Redux;

    using Core.Common.Notifications.Store;

    /// <summary>
    /// Updates never change this instance; each one builds a successor with the next revision and
    /// dispatches it.
    /// </summary>
    public class Notification : INotification
    {
        private readonly TimeSpan expiry;
        private readonly Func<IStore> storeFactory;

        public Notification(
            uint id,
            int revision,
            object publisher,
            TimeSpan expiry,
            ENotificationIcon icon,
            string message,
            ENotificationPriority priority,
            ENotificationOptions options,
            Action<INotification> onExpired,
            int progressPercentage,
            Action<INotification> onInteraction,
            Action<INotification> onCancelled,
            Func<IStore> storeFactory,
            IList<NotificationButtonInfo> customButtons)
        {
            this.Id = id;
            this.Revision = revision;
            this.Publisher = publisher;
            // Local time at construction, so each revision carries its own Published time.
            this.Published = DateTime.Now;
            this.expiry = expiry;
            this.Icon = icon;
            this.Message = message;
            this.Priority = priority;
            this.Options = options;
            this.OnExpired = onExpired;
            this.ProgressPercentage = progressPercentage;
            this.OnInteraction = onInteraction;
            this.OnCancelled = onCancelled;
            this.storeFactory = storeFactory;
            this.CustomButtons = customButtons ?? new List<NotificationButtonInfo>();
        }

        public uint Id { get; private set; }
        /// <summary>
        /// Instances of notifications are immutable.  The revision is incremented every time something (e.g. progress percentage) changes within the same notification.
        /// This allows notification watchers to detect new (and seen) notifications, as well as re-instate dismissed notifications when something within that notification changes.
        ///
        /// For example, an updatable notification could be dismissed by the user, but then later a product update is initiated.
        /// Because we create a new notification and increment the revision, the notification watcher knows this is a new notification, with new information, that the user hadn't previously seen and so it will not have been marked as dismissed.
        /// </summary>
        public int Revision { get; private set; }
        public object Publisher { get; private set; }
        /// <summary>
        /// While progress lies in 0 to 99 the expiry is -1 ms, meaning it does not expire; below 0
        /// or at 100 and over the configured expiry applies.
        /// </summary>
        public TimeSpan Expiry =>
            this.ProgressPercentage < 0 || this.ProgressPercentage >= 100 ? this.expiry : TimeSpan.FromMilliseconds(-1);
        public DateTime Published { get; private set; }
        public ENotificationIcon Icon { get; private set; }
        public string Message { get; private set; }
        public ENotificationPriority Priority { get; private set; }
        public ENotificationOptions Options { get; private set; }
        public Action<INotification> OnExpired { get; private set; }
        public IList<NotificationButtonInfo> CustomButtons { get; private set; }
        public int ProgressPercentage { get; private set; }

        public void UpdateProgress(int newProgressPercentage) => this.UpdateProgress(newProgressPercentage, null);

        public void UpdateProgress(int newProgressPercentage, string newMessage) =>
            this.DoUpdateNotification(newProgressPercentage, newMessage, null);

        public void UpdateMessage(string newMessage) => this.DoUpdateNotification(null, newMessage, null);

        public void UpdateMessageAndButtons(string newMessage, IList<NotificationButtonInfo> newButtons) =>
            this.DoUpdateNotification(null, newMessage, newButtons);

        public Action<INotification> OnInteraction { get; private set; }
        public Action<INotification> OnCancelled { get; private set; }

        /// <summary>
        /// A null argument keeps the current value, so a message or button list cannot be cleared
        /// to null through this path.
        /// </summary>
        private void DoUpdateNotification(
            int? newProgressPercentage,
            string newMessage,
            IList<NotificationButtonInfo> newButtons)
        {
            var notification = new Notification(
                this.Id,
                this.Revision + 1,
                this.Publisher,
                this.expiry,
                this.Icon,
                newMessage ?? this.Message,
                this.Priority,
                this.Options,
                this.OnExpired,
                newProgressPercentage ?? this.ProgressPercentage,
                this.OnInteraction,
                this.OnCancelled,
                this.storeFactory,
                newButtons ?? this.CustomButtons);

            this.storeFactory().Dispatch(new UpdateNotification(notification));
        }
    }
}
