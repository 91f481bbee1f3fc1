/*
 * Store action asking to update one or more devices by MAC address; the middleware handles it, so
 * reducers never receive it.
 */
using Redux;
using System.Collections.Generic;
 
namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDevicePerformUpdate : IAction
    {
        /// <summary>
        /// A single address becomes a one-element array.
        /// </summary>
        public UpdatableDevicePerformUpdate(string macAddress) : this(new[] { macAddress }) { }

        public UpdatableDevicePerformUpdate(IEnumerable<string> macAddresses)
        {
            MacAddresses = macAddresses;
        }

        public IEnumerable<string> MacAddresses { get; private set; }
    }
}
