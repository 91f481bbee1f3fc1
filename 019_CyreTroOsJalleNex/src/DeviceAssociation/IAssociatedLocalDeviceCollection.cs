using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    /// <summary>
    /// The local and account devices, one entry a device, until disposed.
    /// </summary>
    public interface IAssociatedLocalDeviceCollection : IDisposable
    {
        IWatchable<IEnumerable<IAssociatedLocalDevice>> Devices { get; }
    }
}
