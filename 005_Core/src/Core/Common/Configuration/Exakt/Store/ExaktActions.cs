/*
 * Three store actions, each keyed by a device MAC address and handled by ExaktReducer: add creates
 * an empty entry, set replaces that device's list, and remove deletes the entry.
 */
namespace Core.Common.Configuration.Exakt.Store
{
    using System.Collections.Generic;

    using global::Redux;

    public class VolkanoDeviceAdd : IAction
    {
        public VolkanoDeviceAdd(string macAddress)
        {
            this.MacAddress = macAddress;
        }

        public string MacAddress { get; }
    }

    public class VolkanoDeviceRemove : IAction
    {
        public VolkanoDeviceRemove(string macAddress)
        {
            this.MacAddress = macAddress;
        }

        public string MacAddress { get; }
    }

    public class VolkanoDeviceSetExaktDevices : IAction
    {
        public VolkanoDeviceSetExaktDevices(string macAddress, IEnumerable<ExaktDevice> exaktDevices)
        {
            this.MacAddress = macAddress;
            this.ExaktDevices = exaktDevices;
        }

        public string MacAddress { get; }
        /// <summary>
        /// The sequence is held as given, so a lazy sequence is evaluated again each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<ExaktDevice> ExaktDevices { get; }
    }
}
