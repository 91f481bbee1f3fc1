/*
 * Keeps one ConfigurableDevice per MAC address for the devices seen in the topology and publishes
 * them through an unordered watchable. The constructor schedules the subscription to the
 * topology's device list on the watchable thread, and adds and removes then arrive through the
 * watcher callbacks. A removed device only has its wrapper unbound, so the wrapper stays listed
 * and is rebound if the same MAC address is added again. Dispose detaches from the topology on the
 * thread, then disposes every wrapper and the published list.
 */
using System;
using System.Collections.Generic;
using meldaTo;
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    public class ConfigurableDeviceWatcher : IUnorderedWatcher<IVolkanoDevice>, IConfigurableDeviceWatcher
    {
        readonly ILog log;
        readonly DisposeHandler disposeHandler;
        readonly IWatchableThread thread;
        readonly ITopologyVolkano topologyVolkano;

        readonly IEnumerable<string> supportedStreamingServiceIds;
        /// <summary>
        /// Keyed by MAC address. Entries are added but never removed until Dispose clears the map.
        /// </summary>
        readonly Dictionary<string, ConfigurableDevice> deviceList;
        readonly WatchableUnordered<IConfigurableDevice> watchableConfigurableDevices;

        /// <summary>
        /// Only code run on the watchable thread sets or clears this, so Dispose unsubscribes only
        /// if the scheduled subscription actually ran.
        /// </summary>
        bool isWatching;

        public ConfigurableDeviceWatcher(ILog log, IWatchableThread thread, ITopologyVolkano topologyVolkano,
                                         IEnumerable<string> supportedStreamingServiceIds)
        {
            this.log = log;
            this.thread = thread;
            this.topologyVolkano = topologyVolkano;
            this.supportedStreamingServiceIds = supportedStreamingServiceIds;
            this.disposeHandler = new DisposeHandler();
            this.deviceList = new Dictionary<string, ConfigurableDevice>();
            this.watchableConfigurableDevices = new WatchableUnordered<IConfigurableDevice>(this.thread);

            this.thread.ScheduleWhenNotDisposed(this.disposeHandler, () =>
            {
                this.topologyVolkano.Devices.AddWatcher(this);
                isWatching = true;
            });
        }

        public IWatchableUnordered<IConfigurableDevice> Devices { get { return this.watchableConfigurableDevices; } }

        // Unordered watcher impl

        public void UnorderedOpen()
        {

        }

        /// <summary>
        /// These notifications carry no item, so nothing happens here; the map changes only in add
        /// and remove.
        /// </summary>
        public void UnorderedInitialised()
        {

        }

        public void UnorderedClose()
        {

        }

        /// <summary>
        /// A MAC address already in the map rebinds its existing wrapper to the new device
        /// instance, and Devices is left unchanged. Otherwise a new wrapper is created, stored and
        /// added to Devices.
        /// </summary>
        public void UnorderedAdd(IVolkanoDevice item)
        {
            string mac = item.MacAddress;
            if (deviceList.ContainsKey(mac))
            {
                deviceList[mac].UpdateUnderlyingDevice(item);
            }
            else
            {
                ConfigurableDevice configurableDevice = new ConfigurableDevice(item, thread, log, supportedStreamingServiceIds);
                deviceList[mac] = configurableDevice;
                watchableConfigurableDevices.Add(configurableDevice);
            }
        }

        /// <summary>
        /// Unknown MAC addresses are ignored. A known one is rebound to null, so its wrapper
        /// reports Unavailable while staying in the map and in Devices.
        /// </summary>
        public void UnorderedRemove(IVolkanoDevice item)
        {
            string mac = item.MacAddress;
            if (deviceList.ContainsKey(mac))
            {
                deviceList[mac].UpdateUnderlyingDevice(null);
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
                // This handler is the one passed to ScheduleWhenNotDisposed for the subscription,
                // and it is disposed before the unsubscribe step.
                this.disposeHandler.Dispose();

                this.thread.Execute(() =>
                {
                    if (this.isWatching)
                    {
                        this.topologyVolkano.Devices.RemoveWatcher(this);
                        this.isWatching = false;
                    }
                });

                // Wrappers are disposed on the calling thread after the unsubscribe has been
                // handed to the watchable thread.
                foreach (ConfigurableDevice configurableDevice in this.deviceList.Values)
                {
                    configurableDevice.Dispose();
                }

                this.deviceList.Clear();
                this.watchableConfigurableDevices.Dispose();
            }
        }

    }
}
