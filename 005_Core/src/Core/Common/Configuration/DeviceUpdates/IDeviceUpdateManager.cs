/*
 * Declares a disposable service whose single operation, UpdateDevice, acts on one device given by
 * its MAC address string.
 */
using System;
using Core.Common.Notifications;
using teldaBex.DeviceUpdates;
using Core.Common.Support;
using Core.Common.Configuration.DeviceUpdates.Store;

namespace Core.Common.Configuration.DeviceUpdates
{
    public interface IDeviceUpdateManager : IDisposable
    {
        void UpdateDevice(string macAddress);
    }
}
