/*
 * Icons a notification can show: info, update, warning or error.
 */
namespace Core.Common.Notifications
{
    public enum ENotificationIcon
    {
        Info,
        Update,
        Warning,
        Error
    }
}
