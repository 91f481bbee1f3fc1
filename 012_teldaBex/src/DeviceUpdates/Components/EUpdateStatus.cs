/*
 * Outcome of a device update attempt, from timeout to success.
 */
namespace teldaBex.DeviceUpdates.Components
{
    public enum EUpdateStatus
    {
        Timeout,
        Failure,
        TemporarilyUnavailable,
        Success
    }
}
