/*
 * Collects a notification's settings through chained setters and produces an immutable
 * Notification with Build. Build first checks that the options flags match the callbacks and
 * progress that were set. It then takes an id from a counter shared by all builders and gives the
 * notification revision 1. Each later change to the notification makes a higher revision through
 * the store.
 */
namespace Core.Common.Notifications
{
    using System;
    using System.Collections.Generic;

    using global::Redux;

    /// <summary>
    /// - For an updatable notification use one of the following builder chains:
    ///		* new NotificationBuilder(blah).UpdatingNotification(0);
    ///		* new NotificationBuilder(blah).UpdatingNotification(0).SetCancelAction(Cancelled...);
    /// - For simple notifications (not updatable nor interactable)
    ///		* new NotificationBuilder(blah).SetExpiryAction(Expired...)
    ///		* new NotificationBuilder(blah)
    /// - For a simple interactable:
    ///		* new NotificationBuilder(blah).SetInteractionAction(Selected...)
    ///		* new NotificationBuilder(blah).SetExpiryAction(Expired...).SetInteractionAction(Selected...)
    /// </summary>
    public class NotificationBuilder
    {
        /// <summary>
        /// Static, so ids rise across every builder in the process, starting at 0. Each Build call
        /// consumes one id.
        /// </summary>
        private static uint nextId = 0;

        private readonly Func<IStore> storeFactory;

        private ENotificationIcon icon;
        private object publisher;
        private string message;
        private TimeSpan expiry;
        private ENotificationPriority priority;
        private ENotificationOptions options;
        private IList<NotificationButtonInfo> customButtons;

        /// <summary>
        /// Uses ENotificationDuration.Default as the expiry, through the full constructor.
        /// </summary>
        public NotificationBuilder(
            object sender,
            string message,
            Func<IStore> storeFactory,
            ENotificationPriority priority = ENotificationPriority.Info,
            ENotificationOptions options = ENotificationOptions.None)
            : this(
                sender,
                message,
                ENotificationDuration.Default,
                storeFactory,
                priority,
                options)
        {
        }

        /// <summary>
        /// A value of -1 means no progress has been set. Notification.Expiry returns the configured
        /// expiry only while progress is below 0 or at 100 or more, so a notification whose
        /// progress is in 0 to 99 reports an expiry of -1 ms.
        /// </summary>
        private int initialProgress = -1;
        private Action<INotification> onExpired = null;
        private Action<INotification> onCancelled = null;
        private Action<INotification> onInteraction = null;

        public NotificationBuilder(
            object publisher,
            string message,
            ENotificationDuration expiry,
            Func<IStore> storeFactory,
            ENotificationPriority priority = ENotificationPriority.Info,
            ENotificationOptions options = ENotificationOptions.None)
        {
            this.publisher = publisher;
            this.message = message;
            // The enum's numeric value is taken as a number of seconds, so a member whose value is
            // 5 gives an expiry of 5 seconds.
            this.expiry = TimeSpan.FromSeconds((int)expiry);
            this.priority = priority;
            this.options = options;
            this.storeFactory = storeFactory;
        }

        public NotificationBuilder AddCustomButtons(IList<NotificationButtonInfo> buttons)
        {
            // The list is stored as given. If it is left null, Notification substitutes an empty
            // list.
            this.customButtons = buttons;
            return this;
        }

        public NotificationBuilder SetIcon(ENotificationIcon icon)
        {
            this.icon = icon;
            return this;
        }

        public NotificationBuilder SetInitialProgressPercentage(int progressPercentage)
        {
            this.initialProgress = progressPercentage;
            return this;
        }

        public NotificationBuilder SetExpiryAction(Action<INotification> onExpired)
        {
            this.onExpired = onExpired;
            return this;
        }

        public NotificationBuilder SetInteractionAction(Action<INotification> onInteraction)
        {
            this.onInteraction = onInteraction;
            return this;
        }

        public NotificationBuilder SetCancelAction(Action<INotification> onCancelled)
        {
            this.onCancelled = onCancelled;
            return this;
        }

        public INotification Build()
        {
            // Throws InvalidOperationException before an id is consumed if the options and
            // settings disagree.
            this.VerifyConfiguration();

            return new Notification(
                nextId++,
                1,
                this.publisher,
                this.expiry,
                this.icon,
                this.message,
                this.priority,
                this.options,
                this.onExpired,
                this.initialProgress,
                this.onInteraction,
                this.onCancelled,
                this.storeFactory,
                this.customButtons);
        }

        private void VerifyConfiguration()
        {
            if ((this.options & ENotificationOptions.None) != 0)
            {
                return;
            }

            // An Updatable notification needs a start value of 0 or more.
            // SetInitialProgressPercentage(0) passes, while the default of -1 throws.
            if ((this.options & ENotificationOptions.Updatable) != 0)
            {
                if (this.initialProgress < 0)
                {
                    throw new InvalidOperationException("Attempting to construct a Notification with the Updatable option, but have not set an initial progress value.");
                }
            }

            // An Interactable notification needs SetInteractionAction to have been given a
            // callback.
            if ((this.options & ENotificationOptions.Interactable) != 0)
            {
                if (this.onInteraction == null)
                {
                    throw new InvalidOperationException("Attempting to construct a Notification with the Interactable option but have not set an interaction callback.");
                }
            }

            // A Cancellable notification needs SetCancelAction to have been given a callback. Each
            // flag is checked on its own, so combined flags must satisfy every matching rule.
            if ((this.options & ENotificationOptions.Cancellable) != 0)
            {
                if (this.onCancelled == null)
                {
                    throw new InvalidOperationException("Attempting to construct a Notification with the Cancellable option but have not set a cancel callback.");
                }
            }
        }
    }
}
