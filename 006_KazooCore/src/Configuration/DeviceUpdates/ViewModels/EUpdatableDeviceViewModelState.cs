/*
 * Per-device update states: which kind of update is pending, whether it is in progress, and how it
 * ended.
 */
namespace Kazoo.Core.Configuration.DeviceUpdates.ViewModels
{
    public enum EUpdatableDeviceViewModelState
    {
        Unknown,
        FirmwareUpdateAvailable,
        ExaktUpdateAvailable,
        CombinedUpdateAvailable,
        Updating,
        UpdateSuccess,
        UpdateFailed
    }
}
