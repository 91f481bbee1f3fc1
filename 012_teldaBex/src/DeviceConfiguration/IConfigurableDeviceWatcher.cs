/*
 * Disposable source of the current unordered set of configurable devices.
 */
using System;
using teldaBex.Common;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    public interface IConfigurableDeviceWatcher : IDisposable
    {
        IWatchableUnordered<IConfigurableDevice> Devices { get; }
    }
}
