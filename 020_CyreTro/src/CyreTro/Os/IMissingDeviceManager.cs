using System;

namespace CyreTro.Os
{
    /// <summary>
    /// Tells whether a device the zone masters expect has not been found.
    /// </summary>
    public interface IMissingDeviceManager
    {
        IObservable<bool> HasMissingDevices { get; }
    }
}
