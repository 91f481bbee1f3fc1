/*
 * Disposable source of the current unordered set of updatable devices.
 */
using System;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    public interface IUpdatableDeviceWatcher : IDisposable
    {
        IWatchableUnordered<IUpdatableDevice> Devices { get; }
    }
}
