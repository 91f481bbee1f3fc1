/*
 * Keeps one store-syncing watcher per updatable device, keyed by MAC address. Registration with
 * the device watcher is scheduled on the injected thread, and from then on devices arrive through
 * UnorderedAdd and leave through UnorderedRemove. Each ExaktStatusWatcher dispatches an add action
 * when it is built. It then queues a set action for every change to its device's exakt list, and
 * it dispatches a remove action when disposed. Dispose marks the manager disposed so that a
 * registration not yet run is skipped, hands unregistering to the thread, and disposes the device
 * watcher and every per-device watcher.
 */
namespace Core.Common.Configuration.Exakt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::Redux;

    using Core.Common.Support.Store;

    using teldaBex.Common;
    using teldaBex.DeviceUpdates;

    using CyreTro.Os.App;

    using meldaTo;

    public class ExaktManager : IDisposable, IUnorderedWatcher<IUpdatableDevice>
    {
        private readonly ILog log;
        private readonly IStore store;
        private readonly IWatchableThread thread;
        private readonly IUpdatableDeviceWatcher updatableDeviceWatcher;
        /// <summary>
        /// Both dictionaries are keyed by MAC address and kept in step, since UnorderedAdd and
        /// UnorderedRemove each change both of them.
        /// </summary>
        private readonly Dictionary<string, IUpdatableDevice> deviceLookup;
        private readonly Dictionary<string, ExaktStatusWatcher> deviceWatcherLookup;
        private bool disposed;
        private bool isWatching;

        public ExaktManager(
            IUpdatableDeviceWatcher updatableDeviceWatcher,
            IWatchableThread thread,
            ILog log,
            IStore store)
        {
            this.log = log;
            this.store = store;
            this.thread = thread;
            this.updatableDeviceWatcher = updatableDeviceWatcher;
            this.deviceLookup = new Dictionary<string, IUpdatableDevice>();
            this.deviceWatcherLookup = new Dictionary<string, ExaktStatusWatcher>();

            // Registration runs later on the thread. The disposed check skips it if Dispose ran
            // first, and isWatching tells Dispose whether there is anything to unregister.
            this.thread.Schedule(() =>
            {
                if (!this.disposed)
                {
                    this.updatableDeviceWatcher.Devices.AddWatcher(this);
                    this.isWatching = true;
                }
            });
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedOpen()
        {
        }

        public void UnorderedAdd(IUpdatableDevice item)
        {
            var macAddress = item.MacAddress;

            // Building the watcher dispatches VolkanoDeviceAdd straight away, before the
            // dictionaries are touched.
            var exaktWatcher = new ExaktStatusWatcher(item, this.store);

            // Dictionary.Add throws ArgumentException if this MAC address is already present.
            this.deviceLookup.Add(macAddress, item);
            this.deviceWatcherLookup.Add(macAddress, exaktWatcher);
        }

        public void UnorderedRemove(IUpdatableDevice item)
        {
            var macAddress = item.MacAddress;

            // The indexer throws KeyNotFoundException for a MAC address that was never added,
            // before either dictionary is changed.
            var exaktWatcher = this.deviceWatcherLookup[macAddress];

            this.deviceLookup.Remove(macAddress);
            this.deviceWatcherLookup.Remove(macAddress);

            // Disposing stops list forwarding and dispatches VolkanoDeviceRemove for this device.
            exaktWatcher.Dispose();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This is set first so that a scheduled registration which has not yet run finds
                // it and does nothing.
                this.disposed = true;

                if (this.isWatching)
                {
                    // Removal goes through the same thread as the registration.
                    this.thread.Execute(() =>
                    {
                        this.updatableDeviceWatcher.Devices.RemoveWatcher(this);
                    });
                }

                this.updatableDeviceWatcher.Dispose();

                this.deviceLookup.Clear();

                // Each watcher's disposal dispatches a VolkanoDeviceRemove for its own device.
                foreach (var watcher in this.deviceWatcherLookup.Values)
                {
                    watcher.Dispose();
                }

                this.deviceWatcherLookup.Clear();
            }
        }
    }

    /// <summary>
    /// Mirrors one device's exakt device list into the store, sending list updates through the base
    /// class's cancellable queue.
    /// </summary>
    internal class ExaktStatusWatcher : AsyncDispatchWatcher
    {
        readonly IUpdatableDevice device;
        readonly IDisposable exaktDevicesWatcher;

        public ExaktStatusWatcher(IUpdatableDevice device, IStore store)
            : base(store)
        {
            this.device = device;

            // Sent at once, outside the cancellable queue, so the device entry exists before any
            // list update can arrive.
            this.store.Dispatch(new Store.VolkanoDeviceAdd(this.device.MacAddress));

            this.exaktDevicesWatcher = this.CreateExaktDevicesWatcher();
        }

        IDisposable CreateExaktDevicesWatcher()
        {
            // Each new list is projected to Store.ExaktDevice values holding only Id and
            // IsInternal. Select is lazy, so the projection runs whenever the action's sequence is
            // enumerated.
            return this.device.ExaktDevices.CreateWatcher(newInfo =>
                this.Dispatch(new Store.VolkanoDeviceSetExaktDevices(
                    this.device.MacAddress,
                    newInfo.Select(x => new Store.ExaktDevice { Id = x.Id, IsInternal = x.IsInternal }))));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The list watcher is stopped first, so no new set action is queued for this
                // device after its removal has been sent.
                this.exaktDevicesWatcher.Dispose();

                // Removal bypasses the queue, so the cancellation done by base.Dispose just below
                // cannot drop it.
                this.DispatchWithoutCancellation(new Store.VolkanoDeviceRemove(this.device.MacAddress));
            }

            base.Dispose(disposing);
        }
    }
}
