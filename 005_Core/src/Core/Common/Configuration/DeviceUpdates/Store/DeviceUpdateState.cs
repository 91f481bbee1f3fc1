/*
 * Keys DeviceState records by MAC address string and answers lookups over them: a count of devices
 * with an offered update, lookup by MAC address, and a linear search by UDN.
 */
using System.Collections.Generic;
using Core.Common.Support;
using teldaBex.DeviceUpdates;
using Newtonsoft.Json;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class DeviceUpdateState
    {
        /// <summary>
        /// A new store starts with an empty dictionary, so lookups and counts on it see no devices
        /// instead of failing.
        /// </summary>
        public DeviceUpdateState()
        {
            this.Devices = new Dictionary<string, DeviceState>();
        }

        public DeviceUpdateState(
            IReadOnlyDictionary<string, DeviceState> devices)
        {
            this.Devices = devices;
        }

        public IReadOnlyDictionary<string, DeviceState> Devices { get; private set; }

        /// <summary>
        /// Counts through DeviceState.IsUpdateAvailable; for example, two devices reporting
        /// UpdateAvailable, one of them unavailable, give 1.
        /// </summary>
        public int GetNumberOfDevicesWithUpdates()
        {
            var count = 0;

            foreach (var device in this.Devices.Values)
            {
                if (device.IsUpdateAvailable())
                {
                    count++;
                }
            }

            return count;
        }

        public DeviceState GetStateForDevice(string macAddress)
        {
            // Guarded before TryGetValue, which on a Dictionary throws for a null key.
            if (macAddress == null)
            {
                return null;
            }

            DeviceState state = null;
            // An unknown address leaves state null, so callers get null both for a missing device
            // and for null input.
            this.Devices.TryGetValue(macAddress, out state);
            return state;
        }

        /// <summary>
        /// Returns the first entry, in dictionary enumeration order, whose product information has
        /// this UDN. Entries without product information are skipped, and no match gives (null,
        /// null).
        /// </summary>
        public (string, DeviceState) GetByDeviceUdn(string udn)
        {
            foreach (var kvp in this.Devices)
            {
                var state = kvp.Value.ProductInformation;
                var hasState = state != null;
                var matchesUdn = hasState && state.Udn == udn;
                if (hasState && matchesUdn)
                {
                    return (kvp.Key, kvp.Value);
                }
            }

            return (null, null);
        }
    }
}
