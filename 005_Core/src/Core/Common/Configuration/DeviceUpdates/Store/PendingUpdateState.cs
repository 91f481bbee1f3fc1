/*
 * Describes an update waiting for a device: the new firmware version string, its release date and
 * a sequence of ExaktUpdate entries.
 */
using System;
using Core.Common.Support;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class PendingUpdateState
    {
        /// <summary>
        /// The constructor always replaces this empty initial sequence with its argument.
        /// </summary>
        public IEnumerable<ExaktUpdate> ExaktUpdates { get; private set; } = Enumerable.Empty<ExaktUpdate>();
        
        public PendingUpdateState(string newFirmwareVersion, DateTime releaseDate, IEnumerable<ExaktUpdate> exaktUpdates)
        {
            this.ReleaseDate = releaseDate;
            this.NewFirmwareVersion = newFirmwareVersion;
            this.ExaktUpdates = exaktUpdates;
        }

        public DateTime ReleaseDate { get; private set; }

        /// <summary>
        /// A NewFirmwareVersion missing from the JSON is populated with null.
        /// </summary>
        [DefaultValue(default(string))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string NewFirmwareVersion { get; private set; }
    }
}
