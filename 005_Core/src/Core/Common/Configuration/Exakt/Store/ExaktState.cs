/*
 * Store state that maps a MAC address to a list of ExaktDevice entries, each holding an id and an
 * internal flag.
 */
using System.Collections.Generic;

namespace Core.Common.Configuration.Exakt.Store
{
    public class ExaktState
    {
        /// <summary>
        /// Starts with no devices, so lookups return null rather than failing.
        /// </summary>
        public ExaktState()
        {
            Devices = new Dictionary<string, DeviceExaktState>();
        }

        public ExaktState(IReadOnlyDictionary<string, DeviceExaktState> devices)
        {
            Devices = devices;
        }

        public IReadOnlyDictionary<string, DeviceExaktState> Devices { get; private set; }

        /// <summary>
        /// Returns null for a null MAC or for one with no entry; the null check comes first because
        /// a Dictionary lookup throws on a null key.
        /// </summary>
        public DeviceExaktState GetStateForDevice(string macAddress)
        {
            if (macAddress == null) return null;

            DeviceExaktState state = null;
            Devices.TryGetValue(macAddress, out state);
            
            return state;
        }
    }

    public class DeviceExaktState
    {
        public DeviceExaktState(IEnumerable<ExaktDevice> devices)
        {
            Devices = devices;
        }

        public IEnumerable<ExaktDevice> Devices { get; private set; }
    }

    public class ExaktDevice
    {
        public string Id { get; set; }
        public bool IsInternal { get; set; }
    }
}
