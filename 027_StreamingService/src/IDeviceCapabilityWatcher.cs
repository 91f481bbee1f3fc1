/*
 * Exposes an observable of device support states and the device currently being tracked.
 */
using System;

using CyreTro.Os.App;

namespace StreamingService
{
    internal interface IDeviceCapabilityWatcher : IDisposable
    {
        IObservable<EDeviceSupportState> State { get; }

        ITopologyGroup CurrentDevice { get; }
    }
}
