/*
 * Messenger message that describes a notification in one of two forms. It is either a predefined
 * message with optional parameters, or custom text built from a common INotification.
 * FromINotification maps the notification's priority to a local type, copies its text, options,
 * expiry and interaction callback, and marks the message Custom. IsShowing is the only property
 * that can be set after construction.
 */
using System;

using MvvmCross.Plugins.Messenger;

using Core.Common.Notifications;
using System.ComponentModel;

namespace Kazoo.Core
{
    public class MessageNotification : MvxMessage
    {
        public MessageNotification(object aSender, EMessageNotificationType aType, EMessageNotification aMessage)
            : base(aSender)
        {
            Message = aMessage;
            Type = aType;
        }

        public MessageNotification(object aSender, EMessageNotificationType aType, EMessageNotification aMessage, params object[] aParams)
            : this(aSender, aType, aMessage)
        {
            Params = aParams;
        }

        private MessageNotification(object aSender, EMessageNotificationType type, string customMessage, ENotificationOptions options, TimeSpan expiry, Action<INotification> onInteraction)
            : base(aSender)
        {
            // Custom marks that the text comes from CustomMessage instead of being chosen by
            // Message.
            Message = EMessageNotification.Custom;
            CustomMessage = customMessage;
            Type = type;
            Options = options;
            Expiry = expiry;
            OnInteraction = onInteraction;
        }
        
        public EMessageNotification Message
        {
            get;
            private set;
        }
        
        public EMessageNotificationType Type
        {
            get;
            private set;
        }
        
        public object[] Params
        {
            get;
            private set;
        }
        
        public bool IsShowing { get; set; }

        public static MessageNotification FromINotification(INotification notification)
        {
            EMessageNotificationType type = MapCommonNotificationPriorityToKazoo(notification.Priority);
            return new MessageNotification(notification.Publisher, type, notification.Message, notification.Options, notification.Expiry, notification.OnInteraction);
        }

        public string CustomMessage { get; private set; }
        
        public ENotificationOptions Options { get; private set; }

        /// <summary>
        /// Expiry is nullable, and only the private constructor sets it. Messages built with the
        /// public constructors therefore have no expiry.
        /// </summary>
        public TimeSpan? Expiry { get; private set; }

        public Action<INotification> OnInteraction { get; private set; }

        private static EMessageNotificationType MapCommonNotificationPriorityToKazoo(ENotificationPriority priority)
        {
            switch (priority)
            {
                case ENotificationPriority.Info:
                    return EMessageNotificationType.Info;
                case ENotificationPriority.Warning:
                    return EMessageNotificationType.Warning;
                case ENotificationPriority.Error:
                    return EMessageNotificationType.Error;
                default:
                    // Any priority other than Info, Warning or Error throws here, so
                    // FromINotification fails before any message is built.
                    throw new InvalidEnumArgumentException();
            }
        }
    }
}
