/*
 * States the device update screen can be in, from no systems to update available.
 */
namespace Kazoo.Core.Configuration.DeviceUpdates.ViewModels
{
    public enum EDeviceUpdateState
    {
        NoSystems,
        NoUpdateAvailable,
        MustUseKonfig,
        UpdateAvailable
    }
}
