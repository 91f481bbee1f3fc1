/*
 * Wraps a device and asynchronously creates one service proxy for each service flag passed in. The
 * constructor runs CreateProxies, which requests every enabled proxy through CreateProxy and
 * combines the requests into SubscriptionTask. When that task finishes without fault, the
 * subscribed flag is set, and the proxy getters assert on it, so callers must await
 * SubscriptionTask before reading proxies. Property reads go through a dispose handler lock.
 * Dispose cancels pending creation and disposes every proxy that was stored.
 */
using lorbeTor.Topology.Updates;
using CyreTro.Os.App;
using CyreTro.Os.Exakt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    internal class VolkanoDevice : IVolkanoDevice
    {
        private readonly IDevice device;
        /// <summary>
        /// Service flags are fixed at construction; they decide which proxies are requested and
        /// back the Supports and IsMain properties.
        /// </summary>
        private readonly bool hasVolkanoService;
        private readonly bool hasUpdateService;
        private readonly bool hasProductService;
        private readonly bool hasPrivacyService;
        private readonly bool hasConfigAppService;
        private readonly bool hasZonesService;
        private readonly bool hasExaktService;

        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Holds the cancellation registrations made by CreateProxy so they can be released
        /// together on Dispose.
        /// </summary>
        private readonly CompositeDisposable tokenWatchers;
        /// <summary>
        /// One token shared by every proxy request and by the continuation that sets subscribed.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        private bool disposed;
        /// <summary>
        /// Set only by the SubscriptionTask continuation and read by the proxy getters' asserts.
        /// </summary>
        private bool subscribed;

        private IProxyUpdate proxyUpdate;
        private IProxyVolkano proxyVolkano;
        private IProxyProduct proxyProduct;
        private IProxyPrivacy proxyPrivacy;
        private IProxyConfigApp proxyConfigApp;
        private IProxyZones proxyZones;
        private IProxyExakt proxyExakt;

        public VolkanoDevice(
            IDevice device,
            bool hasVolkanoService,
            bool hasProductService,
            bool hasUpdateService,
            bool hasPrivacyService,
            bool hasConfigAppService,
            bool hasZonesService,
            bool hasExaktService)
        {
            this.device = device;
            this.hasVolkanoService = hasVolkanoService;
            this.hasUpdateService = hasUpdateService;
            this.hasProductService = hasProductService;
            this.hasPrivacyService = hasPrivacyService;
            this.hasConfigAppService = hasConfigAppService;
            this.hasZonesService = hasZonesService;
            this.hasExaktService = hasExaktService;

            subscribed = false;
            this.disposeHandler = new DisposeHandler();
            this.tokenWatchers = new CompositeDisposable();
            this.cancellationTokenSource = new CancellationTokenSource();

            CreateProxies();
        }

        public string Udn
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    return this.device.Udn;
                }
            }
        }

        /// <summary>
        /// MacAddress and ProductId are filled from the Volkano proxy when it is created; they stay
        /// null when that service is absent or its proxy has not yet arrived.
        /// </summary>
        public string MacAddress { get; private set; }

        public string ProductId { get; private set; }

        /// <summary>
        /// Splits the product attributes on single spaces, so two space-separated words give two
        /// entries; yields an empty sequence when there is no product proxy or no attributes. It
        /// reads through ProxyProduct, so the subscription assert applies.
        /// </summary>
        public IEnumerable<string> Attributes => this.ProxyProduct?.Attributes?.Split(' ') ?? Enumerable.Empty<string>();

        /// <summary>
        /// A device counts as main exactly when it has the product service; IsFallback is the
        /// negation.
        /// </summary>
        public bool IsMain
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    return this.hasProductService;
                }
            }
        }

        public bool IsFallback => !this.IsMain;

        public bool SupportsUpdate
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    return this.hasUpdateService;
                }
            }
        }

        public bool SupportsConfiguration
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    return this.hasConfigAppService;
                }
            }
        }

        public bool SupportsZones
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    return this.hasZonesService;
                }
            }
        }

        public bool SupportsExakt
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    return this.hasExaktService;
                }
            }
        }

        public IProxyVolkano ProxyVolkano
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    // The assert checks only that subscription completed; a service that was not
                    // enabled still returns null.
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed.");
                    return this.proxyVolkano;
                }
            }
        }

        public IProxyProduct ProxyProduct
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed.");
                    return this.proxyProduct;
                }
            }
        }

        public IProxyPrivacy ProxyPrivacy
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed.");
                    return this.proxyPrivacy;
                }
            }
        }

        public IProxyUpdate ProxyUpdate
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed.");
                    return this.proxyUpdate;
                }
            }
        }

        public IProxyConfigApp ProxyConfigApp
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed");
                    return this.proxyConfigApp;
                }
            }
        }

        public IProxyZones ProxyZones
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed");
                    return this.proxyZones;
                }
            }
        }

        public IProxyExakt ProxyExakt
        {
            get
            {
                using (this.disposeHandler.Lock())
                {
                    Do.Assert(this.subscribed, "Attempting to access proxy before being fully subscribed.");
                    return this.proxyExakt;
                }
            }
        }

        /// <summary>
        /// Completes after every requested proxy has called back; with no services enabled it
        /// completes at once, because WhenAll of an empty list is already complete.
        /// </summary>
        public Task SubscriptionTask { get; private set; }

        private void CreateProxies()
        {
            var tasks = new List<Task<bool>>();

            if (this.hasVolkanoService)
            {
                tasks.Add(CreateProxy<IProxyVolkano>((p) =>
                    {
                        this.proxyVolkano = p;

                        // store properties that don't change
                        this.MacAddress = p.MacAddress;
                        this.ProductId = p.ProductId;
                    }));
            }

            if (this.hasProductService)
            {
                tasks.Add(CreateProxy<IProxyProduct>((p) => this.proxyProduct = p));
            }

            if (this.hasPrivacyService)
            {
                tasks.Add(CreateProxy<IProxyPrivacy>((p) => this.proxyPrivacy = p));
            }

            if (this.hasUpdateService)
            {
                tasks.Add(CreateProxy<IProxyUpdate>((p) => this.proxyUpdate = p));
            }

            if (this.hasConfigAppService)
            {
                tasks.Add(CreateProxy<IProxyConfigApp>((p) => this.proxyConfigApp = p));
            }

            if (this.hasZonesService)
            {
                tasks.Add(CreateProxy<IProxyZones>((p) => this.proxyZones = p));
            }

            if (this.hasExaktService)
            {
                tasks.Add(CreateProxy<IProxyExakt>((p) => this.proxyExakt = p));
            }

            // The continuation runs on the default scheduler unless the combined task faulted. If
            // the token is cancelled first, the continuation is cancelled and subscribed stays
            // false. The boolean results are not inspected, so a proxy that arrived as null still
            // lets subscribed become true.
            this.SubscriptionTask = Task.WhenAll(tasks)
                .ContinueWith((_) => subscribed = true, cancellationTokenSource.Token, TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);
        }

        /// <summary>
        /// Turns the device's callback-based Create into a Task: the callback stores the proxy,
        /// then completes the task with true for a proxy and false for null. TrySet is used because
        /// the callback and cancellation can race, and only the first outcome counts.
        /// </summary>
        private Task<bool> CreateProxy<T>(Action<T> proxyCallback) where T: IProxy
        {
            var tcs = new TaskCompletionSource<bool>();

            this.device.Create<T>((p) =>
                {
                    proxyCallback?.Invoke(p);
                    tcs.TrySetResult(p != null);
                }, cancellationTokenSource.Token);

            // Cancelling the shared token cancels this task if the device has not called back yet.
            tokenWatchers.Add(cancellationTokenSource.Token.Register(() => tcs.TrySetCanceled()));

            return tcs.Task;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing, and the disposing false path releases nothing.
            if (disposing && !this.disposed)
            {
                this.disposed = true;
                this.disposeHandler.Dispose();
                // The registrations are released before Cancel, so Cancel stops the subscription
                // continuation through its token instead of cancelling the per-proxy completion
                // sources.
                this.tokenWatchers.Dispose();
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();

                // Each proxy is disposed only if its creation callback has already stored it.
                this.proxyVolkano?.Dispose();
                this.proxyVolkano = null;
                
                this.proxyProduct?.Dispose();
                this.proxyProduct = null;

                this.proxyUpdate?.Dispose();
                this.proxyUpdate = null;

                this.proxyPrivacy?.Dispose();
                this.proxyPrivacy = null;

                this.proxyConfigApp?.Dispose();
                this.proxyConfigApp = null;

                this.proxyZones?.Dispose();
                this.proxyZones = null;

                this.proxyExakt?.Dispose();
                this.proxyExakt = null;
            }
        }
    }
}
