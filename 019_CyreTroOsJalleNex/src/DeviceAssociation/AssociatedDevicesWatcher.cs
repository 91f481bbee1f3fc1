/*
 * Merges two sources of devices into one watchable list of IAssociatedLocalDevice: proxy products
 * reported through the IUnorderedWatcher callbacks, keyed by ProductId, and cloud-associated
 * devices from the associatedDevices watchable, keyed by SerialNumber. A product and a device with
 * the same key share one AssociatedLocalDevice in combinedLookup. That entry exists while either
 * half is present and is disposed once both are gone. Subscription is scheduled from the
 * constructor and torn down in Dispose, both on the watchable thread. Every change that adds or
 * drops an entry republishes a snapshot of combinedLookup through Devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    public class AssociatedDevicesWatcher :
        IUnorderedWatcher<IProxyProduct>,
        IAssociatedLocalDeviceCollection
    {
        private readonly IWatchableThread thread;
        private readonly IWatchableUnordered<IProxyProduct> productsWatchable;
        private readonly IWatchable<IEnumerable<IAssociatedDevice>> associatedDevices;
        private readonly IWatchable<IAuthenticationStatus> authenticationStatus;
        private readonly meldaTo.ILog log;

        /// <summary>
        /// Published list; it starts empty and is replaced by an array copy of
        /// combinedLookup.Values after each change, so readers are never handed the live dictionary
        /// collection.
        /// </summary>
        private readonly Watchable<IEnumerable<IAssociatedLocalDevice>> watchableDevices;

        /// <summary>
        /// disposed stops a Subscribe that was scheduled but had not yet run when Dispose came;
        /// subscribed lets Unsubscribe skip teardown when Subscribe never ran.
        /// </summary>
        private bool disposed;
        private bool subscribed;
        private IDisposable devicesWatcher;

        /// <summary>
        /// Holds one entry per key present in productsLookup, devicesLookup or both; GetOrCreate
        /// and Remove keep it that way.
        /// </summary>
        private readonly IDictionary<string, AssociatedLocalDevice> combinedLookup;
        private readonly IDictionary<string, IProxyProduct> productsLookup;
        private readonly IDictionary<string, IAssociatedDevice> devicesLookup;

        public AssociatedDevicesWatcher(
            IWatchableThread thread,
            IWatchableUnordered<IProxyProduct> productsWatchable,
            IWatchable<IEnumerable<IAssociatedDevice>> associatedDevices,
            IWatchable<IAuthenticationStatus> authenticationStatus,
            meldaTo.ILog log)
        {
            this.thread = thread;
            this.productsWatchable = productsWatchable;
            this.associatedDevices = associatedDevices;
            this.authenticationStatus = authenticationStatus;
            this.log = log;

            watchableDevices = new Watchable<IEnumerable<IAssociatedLocalDevice>>(this.thread, "WatchableDevices", Enumerable.Empty<IAssociatedLocalDevice>());

            productsLookup = new Dictionary<string, IProxyProduct>();
            devicesLookup = new Dictionary<string, IAssociatedDevice>();
            combinedLookup = new Dictionary<string, AssociatedLocalDevice>();

            // Subscribing is deferred to the watchable thread, so Subscribe may run after Dispose
            // and must check disposed.
            thread.Schedule(
                    Subscribe
                    );
        }

        private void Subscribe()
        {
            thread.Assert();

            if (this.disposed)
            {
                return;
            }

            this.subscribed = true;

            this.productsWatchable.AddWatcher(this);

            this.devicesWatcher = this.associatedDevices.CreateWatcher(
                    values =>
                    {
                        // Diffs by serial number against the previous set. Example: values hold
                        // serials A and B and devicesLookup holds B and C; A is added, C is
                        // removed, and B falls through to the update loop below.
                        var addedSerials = values.Select(v => v.SerialNumber).Except(this.devicesLookup.Values.Select(v => v.SerialNumber));

                        var removedSerials = this.devicesLookup.Values.Select(v => v.SerialNumber).Except(values.Select(v => v.SerialNumber));

                        var added = values.Where(v => addedSerials.Contains(v.SerialNumber)).ToList();
                        var removed = this.devicesLookup.Values.Where(v => removedSerials.Contains(v.SerialNumber)).ToList();

                        foreach (var device in removed)
                        {
                            AssociatedDeviceRemoved(device);
                        }

                        foreach (var device in added)
                        {
                            AssociatedDeviceAdded(device);
                        }

                        // Devices neither added nor removed keep their combined entry, but it is
                        // handed the newest object reported for that serial.
                        var updated = values.Except(removed.Concat(added));

                        foreach (var device in updated)
                        {
                            var key = GetKey(device);

                            var combined = GetOrCreate(key);

                            combined.AssociatedDevice = device;
                        }

                        // Publishes once more after the whole diff, because the update loop
                        // changes entries without publishing.
                        watchableDevices.Update(combinedLookup.Values.ToArray());
                    }, "Subscribe");
        }

        private void Unsubscribe()
        {
            thread.Assert();

            if (!subscribed)
                return;

            this.productsWatchable.RemoveWatcher(this);

            // Only reached when Subscribe ran, so devicesWatcher is set here.
            this.devicesWatcher.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Teardown runs on the watchable thread; a second Dispose call trips the assert.
            this.thread.Execute(
                () =>
                {
                    Do.Assert(!disposed);

                    this.disposed = true;

                    Unsubscribe();

                    // Iterates over copies because ProductRemoved and AssociatedDeviceRemoved
                    // delete from the dictionaries being walked; after both loops each combined
                    // entry has lost both halves and been disposed, as the asserts check.
                    foreach (var product in this.productsLookup.Values.ToArray())
                    {
                        this.ProductRemoved(product);
                    }

                    foreach (var device in this.devicesLookup.Values.ToArray())
                    {
                        this.AssociatedDeviceRemoved(device);
                    }

                    Do.Assert(this.productsLookup.Count() == 0);
                    Do.Assert(this.devicesLookup.Count() == 0);
                    Do.Assert(this.combinedLookup.Count() == 0);

                    watchableDevices.Dispose();
                });
        }

        public IWatchable<IEnumerable<IAssociatedLocalDevice>> Devices
        {
            get
            {
                return this.watchableDevices;
            }
        }

        public void UnorderedAdd(IProxyProduct aItem)
        {
            // Zone sender or receiver products and products without a ProductId are logged and
            // skipped; they never enter any lookup, and UnorderedRemove applies the same filter.
            if (aItem.Attributes.Contains("ZoneSender") || aItem.Attributes.Contains("ZoneReceiver"))
            {
                log.With(nameof(AssociatedDevicesWatcher), nameof(UnorderedAdd)).Write("Ignoring  " + aItem.Device.Udn + " - kustom input or output device.");
                return;
            }

            if (string.IsNullOrEmpty(aItem.ProductId))
            {
                log.With(nameof(AssociatedDevicesWatcher), nameof(UnorderedAdd)).Write("Ignoring  " + aItem.Device.Udn + " - no product id present.");
                return;
            }

            var key = GetKey(aItem);

            // A repeated add for a known ProductId first drops the old product, so ProductAdded's
            // assert that the key is new holds. The combined entry is reused if a device still
            // holds that key.
            if (productsLookup.ContainsKey(key))
            {
                ProductRemoved(productsLookup[key]);
            }

            ProductAdded(aItem);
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

        public void UnorderedRemove(IProxyProduct aItem)
        {
            if (aItem.Attributes.Contains("ZoneSender") || aItem.Attributes.Contains("ZoneReceiver"))
            {
                log.With(nameof(AssociatedDevicesWatcher), nameof(UnorderedRemove)).Write("Ignoring  " + aItem.Device.Udn + " - kustom input or output device.");
                return;
            }

            if (string.IsNullOrEmpty(aItem.ProductId))
            {
                log.With(nameof(AssociatedDevicesWatcher), nameof(UnorderedRemove)).Write("Ignoring  " + aItem.Device.Udn + " - no product id present.");
                return;
            }

            var key = GetKey(aItem);

            // Unknown keys are ignored, so removing a product that was never added does nothing.
            if (productsLookup.ContainsKey(key))
            {
                ProductRemoved(aItem);
            }
        }

        /// <summary>
        /// Attaches the product half of a combined entry, creating the entry when no device shares
        /// the key, and then publishes.
        /// </summary>
        private void ProductAdded(IProxyProduct value)
        {
            var key = GetKey(value);

            Do.Assert(!productsLookup.ContainsKey(key));

            var combined = GetOrCreate(key);

            Do.Assert(combined.Product == null);

            combined.Product = value;

            productsLookup[key] = value;

            watchableDevices.Update(combinedLookup.Values.ToArray());
        }

        /// <summary>
        /// Clears the product half. The entry is disposed, and the list republished, only when no
        /// associated device shares the key; if the entry survives, nothing is published.
        /// </summary>
        private void ProductRemoved(IProxyProduct value)
        {
            var key = GetKey(value);
            Do.Assert(productsLookup.ContainsKey(key));
            Do.Assert(combinedLookup.ContainsKey(key));

            var combined = combinedLookup[key];
            combined.Product = null;

            if (combined.AssociatedDevice == null)
            {
                Remove(key, combined);
            }

            productsLookup.Remove(key);
        }

        private void AssociatedDeviceAdded(IAssociatedDevice value)
        {   
            var key = GetKey(value);

            // Guarded so a second device carrying an already known serial is not attached twice.
            if(!devicesLookup.ContainsKey(key))
            {
                var combined = GetOrCreate(key);

                Do.Assert(combined.AssociatedDevice == null);

                combined.AssociatedDevice = value;

                devicesLookup[key] = value;

                watchableDevices.Update(combinedLookup.Values.ToArray());
            }
        }

        private void AssociatedDeviceRemoved(IAssociatedDevice value)
        {
            var key = GetKey(value);
            Do.Assert(devicesLookup.ContainsKey(key));
            Do.Assert(combinedLookup.ContainsKey(key));

            var combined = combinedLookup[key];
            combined.AssociatedDevice = null;

            if (combined.Product == null)
            {
                Remove(key, combined);
            }

            devicesLookup.Remove(key);
        }

        /// <summary>
        /// Products and devices share one key space: a product's ProductId is matched against a
        /// device's SerialNumber, and that pairs the two halves of an entry.
        /// </summary>
        private string GetKey(IAssociatedDevice device)
        {
            return device.SerialNumber;
        }

        private string GetKey(IProxyProduct product)
        {
            return product.ProductId;
        }

        /// <summary>
        /// The list is republished without the entry before the entry itself is disposed.
        /// </summary>
        private void Remove(string key, AssociatedLocalDevice value)
        {
            combinedLookup.Remove(key);

            watchableDevices.Update(combinedLookup.Values.ToArray());

            value.Dispose();
        }

        private AssociatedLocalDevice GetOrCreate(string key)
        {
            if (combinedLookup.ContainsKey(key))
            {
                return combinedLookup[key];
            }

            // A new entry is made only for a key that neither lookup holds yet; callers add the
            // key to productsLookup or devicesLookup after this call.
            Do.Assert(!productsLookup.ContainsKey(key) &&
                !devicesLookup.ContainsKey(key));

            var value = new AssociatedLocalDevice(this.thread, authenticationStatus, log);

            combinedLookup.Add(key, value);

            return value;
        }

    }
}
