/*
 * Store action recording a device's latest update-check status by MAC address; the reducer applies
 * it only to a device already in the state.
 */
using teldaBex.DeviceUpdates;
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceSetUpdateCheckStatus : IAction
    {
        public UpdatableDeviceSetUpdateCheckStatus(
            string macAddress,
            EUpdateCheckStatus updateCheckStatus)
        {
            this.MacAddress = macAddress;
            this.UpdateCheckStatus = updateCheckStatus;
        }

        public string MacAddress { get; private set; }

        public EUpdateCheckStatus UpdateCheckStatus { get; private set; }
    }
}
