/*
 * Keeps a watchable list of the account's associated devices by polling a device service while the
 * user is logged in. A watcher on the authentication status drives everything: each status change
 * tears down the current poller and, when logged in, starts a new one that fetches devices with
 * that status's bearer token and the given base URI. Each fetch result is handed to the watchable
 * thread, where a failure is logged and may trigger token renewal, and a success replaces the
 * published list with wrappers. CheckNow asks the running poller, if any, for an immediate check.
 */
namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using CyreTro.Os.App;
    using CyreTro.Os.App.HttpClients;
    using CyreTro.Os.JalleNex.Authentication;
    using CyreTro.Os.JalleNex.DataObjects;
    using CyreTro.Os.JalleNex.Services;

    using meldaTo;

    public class AssociatedDevicesPoller : IAssociatedDevicesListener, IDisposable
    {
        /// <summary>
        /// Poll interval in milliseconds, passed to the poller as a TimeSpan of 30 seconds.
        /// </summary>
        private static readonly int kTimespan = 30000;

        private readonly HttpClient httpClient;
        private readonly Watchable<IEnumerable<IAssociatedDevice>> watchableDevices;
        private readonly IDisposable statusWatcher;
        /// <summary>
        /// Replaced on every status change and null while logged out, so CheckNow is then a no-op.
        /// </summary>
        private IPoller poller;

        public AssociatedDevicesPoller(IWatchableThread thread, IHttpClientFactory httpClientFactory, IJalleNexAuthentication jalleNex, string baseUri, ILog log)
        {
            this.httpClient = httpClientFactory.CreateClient();
            this.watchableDevices = new Watchable<IEnumerable<IAssociatedDevice>>(thread, "AssociatedDevices", Enumerable.Empty<IAssociatedDevice>());
            this.statusWatcher = jalleNex.Status.CreateWatcher(s =>
            {
                // Disposing first ensures only one poller is ever kept, whatever the new status
                // is.
                this.poller?.Dispose();
                this.poller = null;

                if (s.IsLoggedIn)
                {
                    this.poller = this.CreatePoller(ct =>
                    {
                        // A fresh configuration and device service are built on each poll, using
                        // the token captured from the status value that created this poller.
                        var configuration = new ServiceConfiguration(this.httpClient, s.BearerToken, baseUri);
                        var devices = this.CreateDeviceService(configuration);
                        return devices.GetAsync(ct).ContinueWith(t =>
                        {
                            thread.Schedule(() =>
                            {
                                // check status : if pollserver no longer running then return
                                if (ct.IsCancellationRequested || t.IsCanceled)
                                {
                                    return;
                                }

                                // An InvalidTokenException anywhere inside the aggregate is
                                // recognised through GetBaseException, and the device list is left
                                // unchanged on any fault.
                                if (t.IsFaulted)
                                {
                                    log.With(nameof(AssociatedDevicesPoller), nameof(this.CreatePoller)).Write(string.Format("Error {0}", t.Exception.GetBaseException()));
                                    if (t.Exception.GetBaseException() is InvalidTokenException)
                                    {
                                        jalleNex.TryRenewToken();
                                    }
                                }
                                else
                                {
                                    // Each wrapper keeps the device service from this poll, so its
                                    // Disassociate uses the same token and base URI.
                                    this.watchableDevices.Update(t.Result.Select(d => new AssociatedDeviceWrapper(d, devices)).ToList());
                                }
                            });
                        });
                    });

                    this.poller.Start();
                }
            });
        }

        /// <summary>
        /// Virtual factory so a subclass can supply a different device service.
        /// </summary>
        protected virtual IDevices CreateDeviceService(ServiceConfiguration configuration)
        {
            return new Devices(configuration);
        }

        /// <summary>
        /// Virtual factory so a subclass can supply its own poller; the default builds each timer
        /// as a SafeTimer.
        /// </summary>
        protected virtual IPoller CreatePoller(Func<CancellationToken, Task> pollFn)
        {
            return new Poller(TimeSpan.FromMilliseconds(kTimespan), a => new SafeTimer(a), pollFn);
        }

        public void CheckNow()
        {
            this.poller?.Check();
        }

        public IWatchable<IEnumerable<IAssociatedDevice>> Devices => watchableDevices;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.httpClient.Dispose();
                this.statusWatcher.Dispose();
                this.watchableDevices.Dispose();

                // Cleared so a CheckNow after disposal does nothing.
                this.poller?.Dispose();
                this.poller = null;
            }
        }




        private class AssociatedDeviceWrapper : IAssociatedDevice
        {
            private readonly AssociatedDevice wrapped;
            private readonly IDevices devicesApi;

            public AssociatedDeviceWrapper(AssociatedDevice wrapped, IDevices devicesApi)
            {
                this.wrapped = wrapped;
                this.devicesApi = devicesApi;
            }

            public string Id => wrapped.Id;

            public string SerialNumber => wrapped.SerialNumber;

            public string Name => wrapped.Name;

            public string ModelName => wrapped.Model;

            public string ManufacturerName => "Peldevio Products Ltd";

            // No product image uri
            public string ProductImageUri => null;

            /// <summary>
            /// Yields null when either the wrapped device or its capabilities are null.
            /// </summary>
            public string DeviceType => wrapped?.DeviceCapabilities?.DeviceType;

            public Task Disassociate()
            {
                // Deletion is keyed by serial number, not by Id.
                return devicesApi.DeleteDevicesAsync(Category2.Ds, SerialNumber);
            }
        }
    }
}
