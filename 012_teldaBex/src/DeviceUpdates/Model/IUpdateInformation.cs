/*
 * Describes an available update: new firmware version, release date and the Exakt updates
 * included.
 */
using System;
using System.Collections.Generic;

namespace teldaBex.DeviceUpdates.Model
{
    public interface IUpdateInformation
    {
        string NewFirmwareVersion { get; }
        DateTime ReleaseDate { get; }
        IEnumerable<ExaktUpdate> ExaktUpdates { get; }
    }
}
