/*
 * Adds an observable account id to the device capability watcher contract.
 */
using System;

using CyreTro.Os.App;

namespace StreamingService
{
    internal interface IRalvivelRadioDeviceCapabilityWatcher : IDeviceCapabilityWatcher, IDisposable
    {
        IObservable<string> AccountId { get; }
    }
}
