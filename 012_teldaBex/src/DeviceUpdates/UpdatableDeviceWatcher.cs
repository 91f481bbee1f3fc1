/*
 * Keeps one UpdatableDevice per MAC address for the topology's devices and publishes them through
 * a watchable collection. It registers itself as a watcher of the topology devices on the
 * watchable thread. An add for a known address swaps the underlying device, an add for a new
 * address creates and publishes a wrapper, and a remove only detaches the underlying device, so
 * the wrapper stays listed. Disposal unregisters, then disposes every wrapper and the collection.
 */
using System;
using System.Collections.Generic;
using meldaTo;
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    public class UpdatableDeviceWatcher : IUnorderedWatcher<IVolkanoDevice>, IUpdatableDeviceWatcher
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly ITopologyVolkano topologyVolkano;

        /// <summary>
        /// Keyed by MAC address, so a device that is added again reuses its existing wrapper
        /// instead of publishing a second one.
        /// </summary>
        private readonly Dictionary<string, UpdatableDevice> deviceList;
        private readonly WatchableUnordered<IUpdatableDevice> watchableUpdatableDevices;

        public UpdatableDeviceWatcher(ILog log, IWatchableThread thread, ITopologyVolkano topologyVolkano)
        {
            this.log = log;
            this.thread = thread;
            this.topologyVolkano = topologyVolkano;

            deviceList = new Dictionary<string, UpdatableDevice>();
            watchableUpdatableDevices = new WatchableUnordered<IUpdatableDevice>(this.thread);
            // Scheduled rather than run inline, so registration happens on the watchable thread.
            this.thread.Schedule(() => this.topologyVolkano.Devices.AddWatcher(this));
        }

        public IWatchableUnordered<IUpdatableDevice> Devices => watchableUpdatableDevices;
        
        /// <summary>
        /// Open, initialised and close events need no handling.
        /// </summary>
        public void UnorderedOpen() { }
        public void UnorderedInitialised() { }
        public void UnorderedClose() { }

        public void UnorderedAdd(IVolkanoDevice item)
        {
            var macAddress = item.MacAddress;

            if (deviceList.ContainsKey(macAddress))
            {
                deviceList[macAddress].UpdateUnderlyingDevice(item);
            }
            else
            {
                var updatableDevice = new UpdatableDevice(item, thread, log);
                deviceList[macAddress] = updatableDevice;
                watchableUpdatableDevices.Add(updatableDevice);
            }
        }
        
        public void UnorderedRemove(IVolkanoDevice item)
        {
            var macAddress = item.MacAddress;

            if (deviceList.ContainsKey(macAddress))
            {
                // The wrapper stays in deviceList and in the published collection.
                deviceList[macAddress].UpdateUnderlyingDevice(null);
                // we don't dispose immediately - this is handled with the timeout code in product base
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregisters from the topology on the watchable thread.
                thread.Execute(() => topologyVolkano.Devices.RemoveWatcher(this));

                foreach (var updatableDevice in deviceList.Values)
                {
                    updatableDevice.Dispose();
                }
                
                deviceList.Clear();
                watchableUpdatableDevices.Dispose();
            }
        }
    }
}
