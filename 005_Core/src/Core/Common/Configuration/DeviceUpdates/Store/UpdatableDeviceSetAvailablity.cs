/*
 * Store action setting whether the device with this MAC address is currently available; the
 * reducer ignores it for unknown devices.
 */
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceSetAvailablity : IAction
    {
        public UpdatableDeviceSetAvailablity(string macAddress, bool isAvailable)
        {
            MacAddress = macAddress;
            IsAvailable = isAvailable;
        }

        public string MacAddress { get; }
        public bool IsAvailable { get; }
    }
}
