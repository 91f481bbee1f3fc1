/*
 * Mirrors the device list of an Exakt proxy into a watchable sequence of IExaktDevice values,
 * published on the given watchable thread. UpdateProxy keeps one subscription at a time. It
 * disposes the previous watcher before subscribing to the new proxy's DeviceList, and a null proxy
 * resets the sequence to empty. Each list change is projected into ExaktDevice objects carrying
 * the id and whether the device is internal.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Os.Exakt;
using System.Linq;

namespace teldaBex.Common.Components
{
    internal class ExaktDevicesWatcher : IDisposable
    {
        private readonly Watchable<IEnumerable<IExaktDevice>> watchableExaktDevices;

        private IDisposable devicesWatcher;

        public ExaktDevicesWatcher(IWatchableThread thread)
        {
            this.watchableExaktDevices = new Watchable<IEnumerable<IExaktDevice>>(
                thread,
                "ExaktDevices",
                Enumerable.Empty<IExaktDevice>());
        }
        public IWatchable<IEnumerable<IExaktDevice>> ExaktDevices => this.watchableExaktDevices;
        /// <summary>
        /// The old watcher is disposed first, so only one DeviceList subscription feeds the
        /// watchable at a time. Passing the same proxy again still resubscribes.
        /// </summary>
        public void UpdateProxy(IProxyExakt proxyExakt)
        {
            devicesWatcher?.Dispose();
            devicesWatcher = null;

            if (proxyExakt != null)
            {
                devicesWatcher = proxyExakt.DeviceList.CreateWatcher(
                    value =>
                    {
                        // A null Devices list publishes an empty sequence. Select is deferred, so
                        // each enumeration of the published value builds fresh ExaktDevice
                        // objects.
                        watchableExaktDevices.Update(value.Devices?.Select(
                            x => new ExaktDevice { Id = x.Id, IsInternal = x.IsInternal() })
                        ?? Enumerable.Empty<IExaktDevice>());
                    });
            }
            else
            {
                this.watchableExaktDevices.Update(Enumerable.Empty<IExaktDevice>());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                devicesWatcher?.Dispose();
                devicesWatcher = null;
                watchableExaktDevices.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
