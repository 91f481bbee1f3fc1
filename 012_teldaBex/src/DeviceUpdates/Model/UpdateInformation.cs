/*
 * Immutable result of an update check: the offered firmware version, its release date and the
 * per-device update entries. A shared placeholder with an empty version, DateTime.MinValue and no
 * entries is used whenever there is no update to describe.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace teldaBex.DeviceUpdates.Model
{
    internal class UpdateInformation : IUpdateInformation
    {
        /// <summary>
        /// Created once and reused, so every placeholder reference is the same object.
        /// </summary>
        private static readonly UpdateInformation placeholderInformationInst
                = new UpdateInformation("", DateTime.MinValue, Enumerable.Empty<ExaktUpdate>());

        public UpdateInformation(string newFirmwareVerison, DateTime releaseDate, IEnumerable<ExaktUpdate> exaktUpdates)
        {
            NewFirmwareVersion = newFirmwareVerison;
            ReleaseDate = releaseDate;
            ExaktUpdates = exaktUpdates;
        }
        
        public string NewFirmwareVersion { get; }
        public DateTime ReleaseDate { get; }
        public IEnumerable<ExaktUpdate> ExaktUpdates { get; }

        public static UpdateInformation PlaceholderInformation { get => placeholderInformationInst; }
    }
}
