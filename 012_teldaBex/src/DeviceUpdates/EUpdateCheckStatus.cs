/*
 * States of checking for available device updates, starting at Unknown.
 */
namespace teldaBex.DeviceUpdates
{
    public enum EUpdateCheckStatus
    {
      Unknown,
      Checking,
      CheckingFailed,
      UpdateAvailable,
      NoUpdates
    }
}
