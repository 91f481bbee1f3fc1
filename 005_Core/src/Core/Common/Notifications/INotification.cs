/*
 * Contract for a notification shown through INotificationManager. Identity and content are
 * read-only, and progress changes only through UpdateProgress. Its callbacks for expiry,
 * interaction and cancellation each receive the notification itself.
 */
using System;
using System.Collections.Generic;

namespace Core.Common.Notifications
{
    public interface INotification
    {
        uint Id { get; }

        int Revision { get; }
        
        object Publisher { get; }

        TimeSpan Expiry { get; }
        
        DateTime Published { get; }
        
        ENotificationIcon Icon { get; }
        
        string Message { get; }

        ENotificationPriority Priority { get; }
        
        ENotificationOptions Options { get;  }
        
        Action<INotification> OnExpired { get; }
        
        IList<NotificationButtonInfo> CustomButtons { get;  }
        
        int ProgressPercentage { get; }
        
        void UpdateProgress(int newPercentage);

        /// <summary>
        /// Overload that also replaces the message text.
        /// </summary>
        void UpdateProgress(int newPercentage, string newMessage);
        
        Action<INotification> OnInteraction { get;  }
                    
        Action<INotification> OnCancelled { get; }
    }
}
