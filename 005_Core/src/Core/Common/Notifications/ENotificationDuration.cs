/*
 * Named notification durations, each with an explicit integer value; Indefinite has the largest.
 */
namespace Core.Common.Notifications
{
    public enum ENotificationDuration
    {
        Default  = 5,
        Extended = 10,
        Long     = 15,
        Indefinite = 1000
    }
}
