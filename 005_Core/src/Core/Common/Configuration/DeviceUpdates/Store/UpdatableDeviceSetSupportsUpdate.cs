/*
 * Store action setting whether the device with this MAC address supports updating; the reducer
 * changes only that flag.
 */
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceSetSupportsUpdate : IAction
    {
        public UpdatableDeviceSetSupportsUpdate(string macAddress, bool supportsUpdate)
        {
            MacAddress = macAddress;
            SupportsUpdate = supportsUpdate;
        }

        public string MacAddress { get; }
        public bool SupportsUpdate { get; }
    }
}
