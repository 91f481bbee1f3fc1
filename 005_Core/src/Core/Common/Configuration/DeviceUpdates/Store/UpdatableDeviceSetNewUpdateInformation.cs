/*
 * Store action carrying a device's pending update: the new firmware version, its release date and
 * its list of updates.
 */
using teldaBex.DeviceUpdates;
using Redux;
using System;
using System.Collections.Generic;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceSetNewUpdateInformation : IAction
    {
        public UpdatableDeviceSetNewUpdateInformation(string macAddress, 
            string newFirmwareVersion, 
            DateTime releaseDate,
            IEnumerable<ExaktUpdate> exaktUpdates)
        {
            this.MacAddress = macAddress;
            this.ReleaseDate = releaseDate;
            this.NewFirmwareVersion = newFirmwareVersion;
            this.ExaktUpdates = exaktUpdates;
        }

        public string MacAddress { get; private set; }

        public DateTime ReleaseDate { get; private set; }

        public string NewFirmwareVersion { get; private set; }

        /// <summary>
        /// ExaktUpdate here resolves to the type in this Store namespace, because types in the
        /// enclosing namespace take precedence over the using directive.
        /// </summary>
        public IEnumerable<ExaktUpdate> ExaktUpdates{ get; private set; }
    }
}
