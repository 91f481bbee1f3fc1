/*
 * Represents one device that may appear both on the local network, as an IProxyProduct, and on the
 * cloud account, as an IAssociatedDevice, and turns the pair into watchable association state,
 * connection and room values. Setting Product subscribes to the product's room and, when the
 * product has the Cloud attribute, asynchronously creates an IProxyCloud whose association and
 * connection watchers feed UpdateState. Setting AssociatedDevice fills descriptive fields when no
 * product supplied them. GetCurrentState combines product presence, cloud support, proxy status,
 * login status and a short pending window after Associate. Setters and watcher callbacks assert
 * the watchable thread, and Associate and Disassociate hop onto it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    internal class AssociatedLocalDevice : IAssociatedLocalDevice
    {
        /// <summary>
        /// Length in milliseconds, passed to Task.Delay, for which a successful Associate keeps
        /// reporting AssociatedToCurrentUser before an associated device is set.
        /// </summary>
        private static int kDefaultPendingDelay = 5000;

        private readonly IWatchableThread thread;
        private readonly meldaTo.ILog log;

        private readonly Watchable<ECloudAssociationState>  watchableState;
        private readonly Watchable<bool>    watchableIsConnected;
        private readonly Watchable<string>  watchableRoom;

        private IProxyProduct product;
        private IAssociatedDevice associatedDevice;
        private IAuthenticationStatus authStatus;
        private string room;
        /// <summary>
        /// Last status parsed from the cloud proxy; it is reset to NotReady each time a new proxy
        /// is created.
        /// </summary>
        private EAssociationState cloudProxyAssociationState;

        private bool disposed;
        /// <summary>
        /// Set after a successful Associate and cleared when the delay ends or when Product or
        /// AssociatedDevice is set; while it is true, an Associated cloud status counts as
        /// associated to the current user.
        /// </summary>
        private bool pendingAssociatedDevice;
        private readonly int pendingDelay;

        private IProxyCloud proxyCloud;

        /// <summary>
        /// Descriptive fields take product values first. A device only supplies them while
        /// productId is still null, a null from either side keeps the earlier value, and the fields
        /// are not cleared when Product is set to null.
        /// </summary>
        private string productId;
        private string modelName;
        private string manufacturerName;
        private string productImageUri;

        /// <summary>
        /// Token handed to the asynchronous proxy creation and cancelled in Unsubscribe, so a
        /// creation still in flight for a replaced product can be cancelled.
        /// </summary>
        private CancellationTokenSource cancelSubscribe;

        private readonly IDisposable authenticationStatusWatcher;
        private IDisposable associationStatusWatcher;
        private IDisposable connectionStatusWatcher;
        private IDisposable roomWatcher;

        public AssociatedLocalDevice(IWatchableThread thread, IWatchable<IAuthenticationStatus> authenticationStatus, meldaTo.ILog log)
            : this(thread, authenticationStatus, log, kDefaultPendingDelay)
        {
        }

        /// <summary>
        /// Lets the pending window be set explicitly; the public constructor passes
        /// kDefaultPendingDelay.
        /// </summary>
        internal AssociatedLocalDevice(IWatchableThread thread, IWatchable<IAuthenticationStatus> authenticationStatus, meldaTo.ILog log, int pendingDelay)
        {
            this.pendingDelay = pendingDelay;
            this.thread = thread;
            this.log = log;

            watchableState = new Watchable<ECloudAssociationState>(thread, "AssociationState", ECloudAssociationState.NotReady);
            watchableIsConnected = new Watchable<bool>(thread, "IsConnected", false);
            watchableRoom = new Watchable<string>(
                thread,
                "Room",
                string.Empty
                );

            // Used until the watcher below delivers the current status; GetCurrentState reads
            // IsLoggedIn from it.
            authStatus = new AuthenticationStatus();

            // Each login change recomputes state, because AssociatedToCurrentUser depends on
            // IsLoggedIn.
            authenticationStatusWatcher = authenticationStatus.CreateWatcher(status =>
            {
                authStatus = status;
                UpdateState();
            }, ".ctor");
        }

        public IWatchable<string> Room
        {
            get
            {
                return watchableRoom;
            }
        }

        public IProxyProduct Product
        {
            get
            {
                return product;
            }
            set
            {
                SetProduct(value);
            }
        }

        private void SetProduct(IProxyProduct value)
        {
            thread.Assert();

            // Any product change ends a pending association window.
            pendingAssociatedDevice = false;

            // The old product's watchers and proxy are released before subscribing to the new one,
            // because Subscribe asserts they are all null.
            if (this.product != null)
            {
                this.Unsubscribe(this.product);
            }

            this.product = value;

            if (this.product != null)
            {
                this.Subscribe(this.product);
                productId = this.product.ProductId;
                modelName = product.ModelName ?? modelName;
                manufacturerName = product.ManufacturerName ?? manufacturerName;
                productImageUri = product.ProductImageUri ?? productImageUri;
            }

            UpdateState();
        }

        /// <summary>
        /// Precondition: no earlier subscription is active; SetProduct ensures this by calling
        /// Unsubscribe first.
        /// </summary>
        private void Subscribe(IProxyProduct product)
        {
            Do.Assert(cancelSubscribe == null);
            Do.Assert(proxyCloud == null);
            Do.Assert(associationStatusWatcher == null);
            Do.Assert(connectionStatusWatcher == null);
            Do.Assert(roomWatcher == null);

            // The room watcher is kept for every product, whether or not it supports the cloud,
            // and copies each room into both the field and Room.
            roomWatcher = product.Room.CreateWatcher(r =>
            {
                room = r;
                this.watchableRoom.Update(r);
            }, nameof(Subscribe));

            this.cancelSubscribe = new CancellationTokenSource();

            // only create proxy if supported
            if (SupportsCloud)
            {
                // Proxy creation completes later on the watchable thread; until then proxyCloud is
                // null and GetCurrentState reports NotReady.
                product.Device.Create<IProxyCloud>(proxy =>
                {
                    thread.Assert();
                    this.proxyCloud = proxy;

                    cloudProxyAssociationState = EAssociationState.NotReady;

                    associationStatusWatcher = proxyCloud.AssociationStatus.CreateWatcher(status =>
                    {
                        // The status arrives as text and is parsed by name into EAssociationState.
                        // If parsing fails, TryParse still writes the enum's default into the
                        // field, but no state is published until the next update.
                        if (Enum.TryParse(status, out cloudProxyAssociationState))
                        {
                            UpdateState();
                        }
                        else
                        {
                            log
                                .With(nameof(AssociatedLocalDevice), nameof(Subscribe))
                                .Write("Unrecognised association state: " + status);
                        }
                    }, nameof(Subscribe));

                    connectionStatusWatcher = proxyCloud.Connected.CreateWatcher(connected =>
                    {
                        this.watchableIsConnected.Update(connected);

                        UpdateState();
                    }, nameof(Subscribe));

                    // Publishes once the proxy exists, moving state out of the NotReady that
                    // applied while proxyCloud was null.
                    UpdateState();

                }, cancelSubscribe.Token);
            }
        }

        private void Unsubscribe(IProxyProduct product)
        {
            // The proxy creation is cancelled first, then the watchers and proxy are released; the
            // cloud ones use null checks because the proxy may never have been created.
            cancelSubscribe.Cancel();
            cancelSubscribe.Dispose();
            cancelSubscribe = null;
            roomWatcher.Dispose();
            roomWatcher = null;

            associationStatusWatcher?.Dispose();
            associationStatusWatcher = null;

            connectionStatusWatcher?.Dispose();
            connectionStatusWatcher = null;

            proxyCloud?.Dispose();
            proxyCloud = null;

            // With no product attached, IsConnected drops back to false.
            this.watchableIsConnected.Update(false);
        }

        public IAssociatedDevice AssociatedDevice
        {
            get
            {
                return associatedDevice;
            }
            set
            {
                SetAssociatedDevice(value);
            }
        }

        private void SetAssociatedDevice(IAssociatedDevice value)
        {
            thread.Assert();

            pendingAssociatedDevice = false;

            associatedDevice = value;

            // Room is republished only if this call changed it. That happens only when the device
            // supplies its name and neither a product nor an earlier device set a room.
            var originalRoom = room;

            if (value != null)
            {
                // If productId is already present, from a product or an earlier device, the
                // existing descriptive fields stay in place.
                if (productId == null)
                {
                    productId = associatedDevice.SerialNumber;

                    room = room ?? associatedDevice.Name;
                    modelName = associatedDevice.ModelName ?? modelName;
                    manufacturerName = associatedDevice.ManufacturerName ?? manufacturerName;
                    productImageUri = associatedDevice.ProductImageUri ?? productImageUri;
                }
            }

            UpdateState();

            if (originalRoom != room)
            {
                this.watchableRoom.Update(room);
            }
        }

        private void UpdateState()
        {
            this.thread.Assert();

            watchableState.Update(GetCurrentState());
        }

        /// <summary>
        /// Example: a product with the Cloud attribute, a created proxy, status Associated, a
        /// logged-in user, no associated device yet and pendingAssociatedDevice true gives
        /// AssociatedToCurrentUser; once the delay clears the flag, the same inputs give
        /// Associated.
        /// </summary>
        private ECloudAssociationState GetCurrentState()
        {
            //if device not present return device not present
            if (product != null)
            {
                //if no cloud support return not supported
                if (!SupportsCloud)
                {
                    return ECloudAssociationState.NotSupported;
                }

                //if no proxy return not ready
                if (proxyCloud == null)
                {
                    return ECloudAssociationState.NotReady;
                }

                switch (cloudProxyAssociationState)
                {
                    case EAssociationState.NotReady:
                        return ECloudAssociationState.NotReady;
                    case EAssociationState.Associated:

                        var cloudState = ECloudAssociationState.Associated;

                        // Being logged in is not enough on its own: the device must also be set as
                        // an associated device or be inside the pending window.
                        if (authStatus.IsLoggedIn && (associatedDevice != null || pendingAssociatedDevice))
                        {
                            cloudState = ECloudAssociationState.AssociatedToCurrentUser;
                        }

                        return cloudState;
                    case EAssociationState.NotAssociated:
                        return ECloudAssociationState.NotAssociated;
                    case EAssociationState.Unclaimed:
                        return ECloudAssociationState.Unclaimed;
                }

                // Reached for any EAssociationState value the switch does not list.
                throw new InvalidOperationException();
            }

            return ECloudAssociationState.DeviceNotPresent;
        }

        private bool SupportsCloud
        {
            get
            {
                // A null product or null Attributes yields false.
                return product?
                    .Attributes?
                    .Contains("Cloud") ?? false;
            }
        }

        public string ModelName
        {
            get
            {
                return modelName;
            }
        }

        public string ManufacturerName
        {
            get
            {
                return manufacturerName;
            }
        }

        public string ProductId
        {
            get
            {
                return productId;
            }
        }

        public string ProductImageUri
        {
            get
            {
                return productImageUri;
            }
        }

        public IWatchable<ECloudAssociationState> AssociationState
        {
            get
            {
                return watchableState;
            }
        }

        public IWatchable<bool> IsConnected
        {
            get
            {
                return watchableIsConnected;
            }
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

            this.thread.Execute(() =>
            {
                Do.Assert(!disposed);

                this.disposed = true;

                // Setting both halves to null runs the setters, which unsubscribe from the product
                // and publish DeviceNotPresent before the watchables are disposed.
                this.Product = null;
                this.AssociatedDevice = null;

                authenticationStatusWatcher.Dispose();

                this.watchableIsConnected.Dispose();
                this.watchableState.Dispose();
            });
        }

        public Task Associate()
        {
            return SetAssociated(true);
        }

        public Task Disassociate()
        {
            return SetAssociated(false);
        }

        /// <summary>
        /// Completes the returned task with true on success, as cancelled if the object is or
        /// becomes disposed, or as faulted. The work runs on the watchable thread, and each
        /// continuation schedules back onto it before touching state.
        /// </summary>
        private Task SetAssociated(bool associated)
        {
            var tcs = new TaskCompletionSource<bool>();

            thread.Schedule(() =>
            {
                if (disposed)
                {
                    tcs.SetCanceled();
                    return;
                }

                // A cloud proxy takes priority. It needs a non-empty bearer token; without one the
                // task faults with InvalidTokenException and the proxy is not called.
                if (this.proxyCloud != null)
                {
                    if (string.IsNullOrEmpty(authStatus.BearerToken))
                    {
                        tcs.SetException(
                                new Authentication.InvalidTokenException()
                                );
                        return;
                    }

                    this.proxyCloud.SetAssociated(authStatus.BearerToken, associated)
                        .ContinueWith(t =>
                        {
                            if (t.IsCanceled)
                            {
                                tcs.SetCanceled();
                            }
                            else if (t.IsFaulted)
                            {
                                // Unwraps the AggregateException so callers see the proxy's own
                                // exception.
                                tcs.SetException(t.Exception.InnerException);
                            }
                            else
                            {
                                thread.Schedule(() =>
                                {
                                    // If disposed in between, the task ends as cancelled.
                                    if (!disposed)
                                    {
                                        if (associated)
                                        {
                                            // Without an associated device, an Associated status
                                            // would show only Associated; the pending flag makes
                                            // it show AssociatedToCurrentUser for pendingDelay
                                            // milliseconds. The task completes without waiting for
                                            // that delay.
                                            pendingAssociatedDevice = true;
                                            UpdateState();

                                            Task.Delay(pendingDelay)
                                                .ContinueWith(task =>
                                                {
                                                    thread.Schedule(() =>
                                                    {
                                                        // The delayed reset is skipped after disposal.
                                                        if (!disposed)
                                                        {
                                                            pendingAssociatedDevice = false;
                                                            UpdateState();
                                                        }
                                                    });
                                                });
                                        }
                                        else
                                        {
                                            // Disassociation is reflected locally at once: the
                                            // status becomes NotAssociated and the associated
                                            // device is dropped, without waiting for the proxy's
                                            // status watcher.
                                            cloudProxyAssociationState = EAssociationState.NotAssociated;
                                            this.AssociatedDevice = null;
                                            UpdateState();
                                        }

                                        tcs.SetResult(true);
                                    }
                                    else
                                    {
                                        tcs.SetCanceled();
                                    }

                                });
                            }
                        });
                }
                else if (this.associatedDevice != null)
                {
                    // With no proxy, the associated device record carries the request through its
                    // own Disassociate; a fault is passed on as the whole AggregateException.
                    this.associatedDevice.Disassociate()
                        .ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                tcs.SetException(t.Exception);
                            }
                            else
                            {
                                thread.Schedule(() =>
                                {
                                    if (!disposed)
                                    {
                                        cloudProxyAssociationState = EAssociationState.NotAssociated;
                                        this.AssociatedDevice = null;
                                        UpdateState();
                                        tcs.SetResult(true);
                                    }
                                    else
                                    {
                                        tcs.SetCanceled();
                                    }
                                });
                            }
                        });
                }
                else
                {
                    // With neither a proxy nor an associated device, nothing can carry the
                    // request, so the task faults.
                    tcs.SetException(
                            new InvalidOperationException("SetAssociated cannot be called when device has no subscription to cloud service")
                            );
                }

            });

            return tcs.Task;
        }
    }

    /// <summary>
    /// ECloudAssociationState is tested as bit flags: most checks ask whether the value shares any
    /// bits with a flag, while IsNotReady compares for exact equality.
    /// </summary>
    public static class ECloudAssociationStateExtensions
    {
        public static bool IsAssociated(this ECloudAssociationState associationState)
        {
            return (associationState & ECloudAssociationState.Associated) != 0;
        }

        public static bool IsNotAssociated(this ECloudAssociationState associationState)
        {
            return (associationState & ECloudAssociationState.NotAssociated) != 0;
        }

        public static bool IsUnclaimed(this ECloudAssociationState associationState)
        {
            return (associationState & ECloudAssociationState.Unclaimed) != 0;
        }

        public static bool IsAssociatedWithCurrentUser(this ECloudAssociationState associationState)
        {
            // Requires both the Associated bits and the ToCurrentUser bits.
            return associationState.IsAssociated() &&
                (associationState & ECloudAssociationState.ToCurrentUser) != 0;
        }

        public static bool IsDeviceAvailable(this ECloudAssociationState associationState)
        {
            // An inverted test: the device counts as available when no NotPresent bit is set.
            return (associationState & ECloudAssociationState.NotPresent) == 0;
        }

        public static bool IsUnsupported(this ECloudAssociationState associationState)
        {
            return (associationState & ECloudAssociationState.NotSupported) != 0;
        }

        public static bool IsNotReady(this ECloudAssociationState associationState)
        {
            return associationState == ECloudAssociationState.NotReady;
        }

        public static bool IsReady(this ECloudAssociationState associationState)
        {
            return !IsNotReady(associationState);
        }
    }
}
