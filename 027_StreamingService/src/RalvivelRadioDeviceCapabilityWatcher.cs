/*
 * Works out whether the current room can use the radio service and which account id it should use.
 * It wraps a general capability watcher. On each state change from that watcher it resets the
 * cancellation source and drops any proxy from the previous state. When the room is Available, it
 * then picks a source for the account id from the room's attributes: either a cloud proxy, whose
 * association status and account id are watched, or a config app proxy that is polled for a
 * fallback key. Results are pushed into two BehaviorSubjects exposed as State and AccountId, and
 * proxy creation and disposal happen on the watchable thread.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;
using StreamingService.Ralvivel;

namespace StreamingService
{
    internal class RalvivelRadioDeviceCapabilityWatcher
        : IRalvivelRadioDeviceCapabilityWatcher
    {
        /// <summary>
        /// With the defaults, polling gives up after 10 reads about 1 second apart, which is
        /// roughly 10 seconds for a key that stays empty.
        /// </summary>
        private static readonly TimeSpan kDefaultPollInterval = TimeSpan.FromSeconds(1);
        private const Int32 kNumberOfPollAttempts = 10;
        internal const string kFallbackConfigAppKey = "ralvivelRadioDeviceId";

        private readonly TimeSpan pollInterval;
        private readonly int numberOfFallbackPollAttempts;
        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        /// <summary>
        /// The account id starts as an empty string and the state starts as NoRoom; subscribers
        /// always receive the latest value of each.
        /// </summary>
        private readonly BehaviorSubject<string> observableAccountId;
        private readonly IDisposable ralvivelSupportWatcherSubscription;
        private readonly BehaviorSubject<EDeviceSupportState> observableState;
        /// <summary>
        /// One token is taken per support state change. The scheduled work, the proxy callbacks and
        /// the poller check that token, so work begun for an earlier state stops once the token is
        /// cancelled.
        /// </summary>
        private readonly ResetableCancellationTokenSource cancellationTokenSource;
        private readonly RalvivelDeviceCapabilityWatcher ralvivelRadioSupportWatcher;

        /// <summary>
        /// The proxy fields are set only inside the creation callbacks and are cleared by
        /// DisposeExistingProxy.
        /// </summary>
        private IProxyCloud proxyCloud;
        private IProxyConfigApp proxyConfigApp;

        private IDisposable associationStateWatcher;
        private IDisposable configAppKeyPoller;

        public RalvivelRadioDeviceCapabilityWatcher(
            meldaTo.ILog log,
            IWatchableThread thread,
            IObservable<IStandardRoom> observableRoom,
            SourceSelectionPolicyDelegate sourceSelectionPolicy,
            String ralvivelServiceId,
            Int32 numberofFallbackPollAttempts = kNumberOfPollAttempts,
            TimeSpan? pollInterval = null)
        {
            this.log = log;
            this.thread = thread;
            // A null pollInterval falls back to the one second default.
            this.pollInterval = pollInterval ?? kDefaultPollInterval;
            this.numberOfFallbackPollAttempts = numberofFallbackPollAttempts;

            cancellationTokenSource = new ResetableCancellationTokenSource();

            ralvivelRadioSupportWatcher = new RalvivelDeviceCapabilityWatcher(log, observableRoom, sourceSelectionPolicy, ralvivelServiceId);

            observableAccountId = new BehaviorSubject<string>(string.Empty);

            observableState = new BehaviorSubject<EDeviceSupportState>(EDeviceSupportState.NoRoom);

            // This subscription is made last, after every field that OnRalvivelSupportStateChanged
            // uses has been assigned.
            ralvivelSupportWatcherSubscription = ralvivelRadioSupportWatcher.State.Subscribe(OnRalvivelSupportStateChanged);
        }

        public IObservable<string> AccountId => observableAccountId;

        public IObservable<EDeviceSupportState> State => observableState;

        public ITopologyGroup CurrentDevice => ralvivelRadioSupportWatcher.CurrentDevice;

        private void OnRalvivelSupportStateChanged(EDeviceSupportState state)
        {
            try
            {
                // A fresh token is captured for this state; everything started below is tied to
                // it.
                cancellationTokenSource.Reset();
                var token = cancellationTokenSource.Token;

                // The old proxy and poller are released before the new state is examined, so a
                // state that is not Available leaves no proxy running.
                DisposeExistingProxy();

                if (state == EDeviceSupportState.Available)
                {
                    var currentRoom = ralvivelRadioSupportWatcher.CurrentDevice;

                    // A room with both attributes uses the cloud proxy; the config app is only
                    // used when the cloud attribute is absent.
                    var currentDeviceHasCloudProxy = currentRoom.Attributes.Contains("peldevio.co.uk:Cloud");
                    var currentDeviceHasConfigApp = currentRoom.Attributes.Contains("ConfigApp");

                    if (currentDeviceHasCloudProxy)
                    {
                        StartWatchingCloudService(currentRoom, token);
                    }
                    else if (currentDeviceHasConfigApp)
                    {
                        TryGetDeviceIdFromConfigApp(currentRoom, token);
                    }
                    else
                    {
                        // An Available state from the inner watcher becomes NoFirmwareSupport when
                        // neither attribute is present.
                        observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
                        observableAccountId.OnNext(string.Empty);
                    }
                }
                else
                {
                    // Any other state is passed through unchanged, with the account id cleared.
                    observableState.OnNext(state);
                    observableAccountId.OnNext(string.Empty);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so one failed change does not propagate out
                // of the subscriber.
                log.With(nameof(RalvivelRadioDeviceCapabilityWatcher), nameof(OnRalvivelSupportStateChanged))
                    .Write("Failed to calculate changes", e);
            }
        }

        private void DisposeExistingProxy()
        {
            // Asserts that the caller is on the watchable thread, where the creation callbacks
            // also write the proxy fields.
            thread.Assert();

            associationStateWatcher?.Dispose();
            associationStateWatcher = null;

            proxyCloud?.Dispose();
            proxyCloud = null;

            configAppKeyPoller?.Dispose();
            configAppKeyPoller = null;

            proxyConfigApp?.Dispose();
            proxyConfigApp = null;
        }

        private void StartWatchingCloudService(ITopologyGroup currentRoom, CancellationToken token)
        {
            // Creation runs later on the watchable thread, so the token is checked again there in
            // case a newer state arrived in the meantime.
            thread.Schedule(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                currentRoom.Device.Create<IProxyCloud>(p =>
                {
                    // The asserts expect DisposeExistingProxy to have run before this callback and
                    // the state not to have changed since.
                    Do.Assert(proxyCloud == null, "Proxy not null in callback");
                    Do.Assert(!token.IsCancellationRequested, "Cancelled in callback");

                    proxyCloud = p;
                    StartWatchingAssociationState(token);
                }, token);
            });
        }

        private void TryGetDeviceIdFromConfigApp(ITopologyGroup currentRoom, CancellationToken token)
        {
            thread.Schedule(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                currentRoom.Device.Create<IProxyConfigApp>(p =>
                {
                    Do.Assert(proxyConfigApp == null, "Proxy not null in callback");
                    Do.Assert(!token.IsCancellationRequested, "Cancelled in callback");

                    proxyConfigApp = p;
                    PollForDeviceIdToBePresent(token);
                }, token);
            });
        }

        private void StartWatchingAssociationState(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Both proxy properties are turned into observables and combined, so nothing is
            // published until each has produced a value.
            var accountIdWatchable = proxyCloud.AccountId.ToObservable();
            var cloudProxyStateWatchable = proxyCloud.AssociationStatus.ToObservable();

            associationStateWatcher = accountIdWatchable
                .CombineLatest(
                    cloudProxyStateWatchable,
                    (id, state) => new { accountId = id, state = state })
                .Subscribe(x =>
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Association status must equal the exact string Associated. For example,
                        // Associated with an empty account id gives NoFirmwareSupport; only
                        // Associated with a non-empty id gives Available.
                        var isAssociated = x.state == "Associated";
                        var hasAccountId = !String.IsNullOrEmpty(x.accountId);

                        if (!isAssociated)
                        {
                            // These two branches publish a state without publishing an account id,
                            // so AccountId keeps its previous value.
                            observableState.OnNext(EDeviceSupportState.NotAssociated);
                        }
                        else if (!hasAccountId)
                        {
                            observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
                        }
                        else
                        {
                            // The state is published before the id, so a subscriber that combines
                            // both first sees Available paired with the previous id.
                            observableState.OnNext(EDeviceSupportState.Available);
                            observableAccountId.OnNext(x.accountId);
                        }
                    }
                    catch (Exception e)
                    {
                        log.With(nameof(RalvivelRadioDeviceCapabilityWatcher), "AssociationStateChanged")
                            .Write("Failed to react to state changes.", e);
                    }
                });
        }

        private void PollForDeviceIdToBePresent(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Polling runs as a separate task, and the token is checked again when that task
            // starts.
            var pollTask = new Task(async () =>
            {
                if (token.IsCancellationRequested) return;

            	var attempt = 0;
            
            	var cancelled = false;
            
            	// Each pass reads the key once. A missing key ends polling with NoFirmwareSupport,
            	// and a non-empty value ends it with Available. An empty value waits pollInterval
            	// before the next attempt.
            	while (attempt < numberOfFallbackPollAttempts)
                {
                    try
                    {
                        (bool keyPresent, string keyValue) = await proxyConfigApp.TryGetValue(kFallbackConfigAppKey);

                        // The token is checked after the await because the read may finish after a
                        // newer state has taken over.
                        if (token.IsCancellationRequested)
                        {
                            cancelled = true;
                            break;
                        }

                        if (!keyPresent)
                        {
                            log.With(nameof(RalvivelRadioDeviceCapabilityWatcher), nameof(PollForDeviceIdToBePresent))
                                .Write("Room doesn't have fallback key present. No firmware support for RalvivelRadio.");
                            observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
                            observableAccountId.OnNext(string.Empty);
                            return;
                        }

                        if (!String.IsNullOrEmpty(keyValue))
                        {
                            observableState.OnNext(EDeviceSupportState.Available);
                            observableAccountId.OnNext(keyValue);
                            return;
                        }

                        // Cancelling the token during this wait throws TaskCanceledException,
                        // which is caught below and treated as a cancellation.
                        await Task.Delay(pollInterval, token);
                    }
                    catch (TaskCanceledException)
                    {
                        cancelled = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        log.With(nameof(RalvivelRadioDeviceCapabilityWatcher), nameof(PollForDeviceIdToBePresent))
                            .Write("Failed to poll for value.", ex);
                        // Any other failure stops polling and falls through to NotAssociated
                        // below, unless a newer state has cancelled the token.
                        cancelled = token.IsCancellationRequested;
                        break;
                    }

                    ++attempt;
                }

                // A cancelled run publishes nothing, which leaves the newer state's values in
                // place.
                if (cancelled)
                {
                    return;
                }
                // This line is reached when every attempt found the key present but empty, or when
                // a read failed without cancellation. With zero attempts configured it is
                // published at once.
                observableState.OnNext(EDeviceSupportState.NotAssociated);
                observableAccountId.OnNext(string.Empty);

            }, TaskCreationOptions.LongRunning);
            pollTask.Start();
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
                cancellationTokenSource.Dispose();
                ralvivelSupportWatcherSubscription.Dispose();
                ralvivelRadioSupportWatcher.Dispose();
                // Proxy disposal goes through thread.Execute because DisposeExistingProxy asserts
                // that it runs on the watchable thread; the two subjects are disposed after it.
                thread.Execute(() =>
                {
                    DisposeExistingProxy();
                });

                observableState.Dispose();
                observableAccountId.Dispose();
            }
        }
    }
}
