/*
 * Store action announcing a new updatable device by MAC address; the reducer gives it a default
 * entry.
 */
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceAdd : IAction
    {

        public UpdatableDeviceAdd(string macAddress)
        {
            MacAddress = macAddress;
        }

        public string MacAddress { get; }
    }
}
