/*
 * Bit flags for notification behaviour; each option has its own bit, so values combine with
 * bitwise OR.
 */
using System;

namespace Core.Common.Notifications
{
    [Flags]
    public enum ENotificationOptions
    {
        None           = 0,
        Updatable      = 1 << 0,
        Interactable   = 1 << 1,
        Cancellable    = 1 << 2,
        ManualDismiss  = 1 << 3
    }
}
