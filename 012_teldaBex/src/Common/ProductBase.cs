/*
 * Shared base for products that wrap a replaceable underlying IVolkanoDevice and publish its state
 * through watchables on one watchable thread. UpdateUnderlyingDevice drives every change. Under
 * LockObject it stores the new device, then refreshes the MAC address, product id, availability,
 * product information and the Exakt device watcher. Last, it calls the subclass hook
 * OnDeviceUpdated. A null device means the product is unavailable. Dispose runs once: it cancels
 * the shared cancellation source and disposes the DisposeHandler, the watchables and the Exakt
 * watcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using teldaBex.Common.Components;
using meldaTo;
using lorbeTor.Topology.Updates;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Exakt;
using IPAddress = System.Net.IPAddress;

namespace teldaBex.Common
{
    public interface IProduct
    {
        string MacAddress { get; }
        string ProductId { get; }
        IWatchable<bool> IsDeviceAvailable { get; }
        IWatchable<IProductInformation> ProductInformation { get; }
        IWatchable<IEnumerable<IExaktDevice>> ExaktDevices { get; }
    }

    internal abstract class ProductBase : IProduct
    {
        private readonly Watchable<bool> watchableIsDeviceAvailable;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Watchable<IProductInformation> watchableProductInformation;
        private readonly ExaktDevicesWatcher exaktDevicesWatcher;

        /// <summary>
        /// Starts as a NullVolkanoDevice so that the first call to UpdateUnderlyingDevice, even
        /// with null, differs from the current device and runs every update step.
        /// </summary>
        private IVolkanoDevice device;
        /// <summary>
        /// Kept across device changes, so data from a new device is merged into what was already
        /// known rather than replacing it.
        /// </summary>
        private IProductInformation productInformation;

        protected ProductBase(ILog log, IWatchableThread thread)
        {
            this.Log = log;
            this.Thread = thread;
            this.device = new NullVolkanoDevice();
            this.productInformation = teldaBex.ProductInformation.Empty;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.watchableIsDeviceAvailable = new Watchable<bool>(this.Thread, "IsDeviceAvailable", false);
            this.watchableProductInformation = new Watchable<IProductInformation>(this.Thread, "ProductInformation", teldaBex.ProductInformation.Empty);
            this.exaktDevicesWatcher = new ExaktDevicesWatcher(this.Thread);
        }

        public string MacAddress { get; private set; }

        public string ProductId { get; private set; }

        public IWatchable<bool> IsDeviceAvailable => watchableIsDeviceAvailable;

        public IWatchable<IEnumerable<IExaktDevice>> ExaktDevices => exaktDevicesWatcher.ExaktDevices;

        public IWatchable<IProductInformation> ProductInformation => watchableProductInformation;

        /// <summary>
        /// The device is assigned before the update steps because UpdateProductInformation reads
        /// this.device. OnDeviceUpdated runs last so subclasses see the refreshed MacAddress,
        /// ProductId, DevicePresent and watchables. Example: switching from device A to null sets
        /// availability to false and empties the Exakt list, while the product information, MAC
        /// address and product id keep their last values.
        /// </summary>
        public void UpdateUnderlyingDevice(IVolkanoDevice newDevice)
        {
            this.Thread.Assert();
            lock (this.LockObject)
            {
                // Interface == compares references, so only a different object instance triggers
                // the update steps.
                if (this.device == newDevice)
                {
                    return;
                }

                this.device = newDevice;
                this.UpdateMacAddress(this.device);
                this.UpdateProductId(this.device);
                this.UpdateAvailability(this.device);
                this.UpdateProductInformation(this.device);
                this.UpdateExaktDevicesWatcher(this.device);

                this.OnDeviceUpdated(this.device);
            }

        }

        protected ILog Log { get; }

        protected IWatchableThread Thread { get; }

        protected DisposeHandler DisposeHandler { get; } = new DisposeHandler();

        protected object LockObject { get; } = new object();

        protected bool DevicePresent { get; private set; }

        /// <summary>
        /// Dispose cancels the source before disposing it. Once cancellation has been requested,
        /// this returns a static pre-cancelled token instead of reading Token from a source that
        /// may already be disposed, which would throw ObjectDisposedException.
        /// </summary>
        protected CancellationToken CancellationToken => this.cancellationTokenSource.IsCancellationRequested
                                                             ? kCancelledToken
                                                             : this.cancellationTokenSource.Token;

        protected bool Disposed { get; private set; } = false;

        protected abstract void OnDeviceUpdated(IVolkanoDevice newDevice);

        /// <summary>
        /// Once set to a non-blank value, the MAC address is never replaced, and a null device
        /// leaves it as is.
        /// </summary>
        private void UpdateMacAddress(IVolkanoDevice device)
        {
            if (string.IsNullOrWhiteSpace(this.MacAddress) && device != null)
            {
                this.MacAddress = device.MacAddress;
            }
        }

        /// <summary>
        /// Only a device reporting SupportsExakt hands its proxy to the watcher. A null or
        /// unsupported device passes null, which empties the published list.
        /// </summary>
        private void UpdateExaktDevicesWatcher(IVolkanoDevice device)
        {
            if (device?.SupportsExakt == true)
            {
                this.exaktDevicesWatcher.UpdateProxy(device.ProxyExakt);
            }
            else
            {
                this.exaktDevicesWatcher.UpdateProxy(null);
            }
        }


        /// <summary>
        /// Same rule as the MAC address: the first non-blank product id is kept.
        /// </summary>
        private void UpdateProductId(IVolkanoDevice device)
        {
            if (string.IsNullOrWhiteSpace(this.ProductId) && device != null)
            {
                this.ProductId = device.ProductId;
            }
        }

        /// <summary>
        /// Availability means only that a device object is present. DevicePresent and the watchable
        /// are kept in step.
        /// </summary>
        private void UpdateAvailability(IVolkanoDevice newDevice)
        {
            var isAvailable = newDevice != null;
            this.DevicePresent = isAvailable;
            this.watchableIsDeviceAvailable.Update(isAvailable);
        }

        /// <summary>
        /// A null device leaves the last published product information in place. Otherwise the
        /// device is merged into the existing information, or used alone when there is none. Both
        /// branches read this.device, which UpdateUnderlyingDevice has already set to newDevice.
        /// </summary>
        private void UpdateProductInformation(IVolkanoDevice newDevice)
        {
            if (newDevice == null)
            {
                return;
            }

            this.productInformation = this.productInformation != null
                                          ? teldaBex.ProductInformation.MergeExistingWithDevice(this.productInformation, this.device)
                                          : teldaBex.ProductInformation.FromDevice(this.device);

            this.watchableProductInformation.Update(this.productInformation);
        }

        private static readonly CancellationToken kCancelledToken = new CancellationToken(true);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposed flag makes repeated calls do nothing. The source is cancelled before it is
        /// disposed, so work holding CancellationToken sees the cancellation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.Disposed)
            {
                this.Disposed = true;
                this.DisposeHandler.Dispose();

                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.watchableIsDeviceAvailable.Dispose();
                this.watchableProductInformation.Dispose();
                this.exaktDevicesWatcher.Dispose();
            }
        }

        /// <summary>
        /// Placeholder for "no device yet". Every member throws NotImplementedException, and
        /// ProductBase only compares it by reference and never reads its members. Its Dispose does
        /// nothing.
        /// </summary>
        private class NullVolkanoDevice : IVolkanoDevice
        {
            public string Udn => throw new NotImplementedException();

            public string MacAddress => throw new NotImplementedException();

            public string ProductId => throw new NotImplementedException();

            public IEnumerable<string> Attributes => throw new NotImplementedException();

            public bool IsMain => throw new NotImplementedException();

            public bool IsFallback => throw new NotImplementedException();

            public bool SupportsUpdate => throw new NotImplementedException();

            public bool SupportsConfiguration => throw new NotImplementedException();

            public bool SupportsZones => throw new NotImplementedException();

            public bool SupportsExakt => throw new NotImplementedException();

            public IProxyUpdate ProxyUpdate => throw new NotImplementedException();

            public IProxyPrivacy ProxyPrivacy => throw new NotImplementedException();

            public IProxyVolkano ProxyVolkano => throw new NotImplementedException();

            public IProxyProduct ProxyProduct => throw new NotImplementedException();

            public IProxyConfigApp ProxyConfigApp => throw new NotImplementedException();

            public IProxyZones ProxyZones => throw new NotImplementedException();

            public IProxyExakt ProxyExakt => throw new NotImplementedException();

            public Task SubscriptionTask => throw new NotImplementedException();

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
            }
        }
    }
}
