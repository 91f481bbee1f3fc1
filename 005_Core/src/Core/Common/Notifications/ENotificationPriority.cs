/*
 * Notification priority levels, declared in rising order from 0 to 2.
 */
namespace Core.Common.Notifications
{
    public enum ENotificationPriority
    {
        Info,
        Warning,
        Error,
    }
}
