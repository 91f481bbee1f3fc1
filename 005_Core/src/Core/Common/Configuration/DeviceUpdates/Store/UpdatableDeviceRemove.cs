/*
 * Store action that drops a device's entry, identified by MAC address, from the update state.
 */
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceRemove : IAction
    {
        public UpdatableDeviceRemove(string macAddress)
        {
            MacAddress = macAddress;
        }

        public string MacAddress { get; }
    }
}
