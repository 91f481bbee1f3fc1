/*
 * Holds the plumbing shared by the streaming service variants: a published service state, a
 * published endpoint and the lifecycle of endpoint creation. Derived classes decide when to call
 * MoveToState, CheckDeviceSupportsService, CancelEndpointCreation, TearDownCurrentEndpoint and
 * CreateEndpoint. This class publishes the results, retries failed creation on a timer and tracks
 * the latest username for the Authenticated message. Derived constructors must call
 * StartWatchingForUsernameChanges once their CurrentUsername source exists.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace StreamingService
{
    abstract class StreamingServiceBase : IOwnedStreamingService
    {
        /// <summary>
        /// Current endpoint, or null when there is none; starts null.
        /// </summary>
        readonly System.Reactive.Subjects.BehaviorSubject<CyreTro.Os.App.IProxyMediaEndpoint> observableEndpoint;
        /// <summary>
        /// Starts as Unknown with an empty message until the first MoveToState.
        /// </summary>
        readonly System.Reactive.Subjects.BehaviorSubject<StreamingServiceStateCollection> observableCombinedState;
        readonly ResetableCancellationTokenSource endpointCreationTokenSource;

        string currentUsernameValue;
        /// <summary>
        /// Delay before a failed endpoint creation is retried: 60 seconds.
        /// </summary>
        static readonly TimeSpan kRetryTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// At most one pending retry; CancelRetryTimer cancels and disposes the previous timer
        /// before a new one is made.
        /// </summary>
        SafeTimer endpointCreationRetryTimer;

        System.IDisposable currentUsernameWatcher;

        public StreamingServiceBase(meldaTo.ILog log, StreamingServiceConstructionParams2 constructionParams)
        {
            Log = log;
            StatusLocalisation = constructionParams.StatusLocalisation;

            ServiceId = constructionParams.ServiceId;

            endpointCreationTokenSource = new ResetableCancellationTokenSource();
            observableEndpoint = new System.Reactive.Subjects.BehaviorSubject<IProxyMediaEndpoint>(null);
            observableCombinedState = new System.Reactive.Subjects.BehaviorSubject<StreamingServiceStateCollection>(new StreamingServiceStateCollection(EStreamingServiceState.Unknown, string.Empty));
        }

        public string ServiceId { get; }

        public IObservable<IProxyMediaEndpoint> Endpoint => observableEndpoint;
        public IObservable<StreamingServiceStateCollection> CombinedState => observableCombinedState;

        public abstract IObservable<EDeviceSupportState> DeviceSupportState { get; }
        public abstract IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }

        public virtual IObservable<bool> SupportsOAuthLogin => System.Reactive.Linq.Observable.Return(false);
        public virtual IObservable<bool> SupportsUsernamePasswordLogin => System.Reactive.Linq.Observable.Return(false);

        public virtual IObservable<EOAuthLoginState> OAuthLoginState => System.Reactive.Linq.Observable.Return(EOAuthLoginState.NotSupported);
        public virtual IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState => System.Reactive.Linq.Observable.Return(EUsernamePasswordLoginState.NotSupported);

        public abstract IObservable<string> CurrentUsername { get; }

        public virtual IOAuthStreamingServiceHandler OAuthHandler => throw new NotSupportedException();
        public virtual IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler => throw new NotSupportedException();

        public abstract Task Logout();

        protected meldaTo.ILog Log { get; }
        protected IStreamingServiceStatusLocalisation StatusLocalisation { get; }

        protected void MoveToState(EStreamingServiceState newState, string statusMessage)
        {
            var currentStatus = observableCombinedState.Value;
            // Only a change of the state enum is logged, but every call publishes, so a new
            // message under the same state, such as Busy with LoggingIn followed by Busy with
            // InternalError, still reaches subscribers.
            if (currentStatus?.State != newState)
            {
                Log.With("StreamingService", nameof(MoveToState)).Write("Service {0} - update state : {1}, {2}", ServiceId, newState, statusMessage);
            }
            
            observableCombinedState.OnNext(new StreamingServiceStateCollection(newState, statusMessage));
        }

        protected void TearDownCurrentEndpoint()
        {
            // The subject is cleared before the endpoint is disposed, so observers stop seeing it
            // before it goes away.
            var currentEndpoint = observableEndpoint.Value;
            if (currentEndpoint != null)
            {
                observableEndpoint.OnNext(null);
                currentEndpoint.Dispose();
            }
        }
        protected void CancelEndpointCreation() => endpointCreationTokenSource.Reset();

        protected void CreateEndpoint(IStreamingServiceEndpointFactory endpointFactory)
        {
            // Resetting first means the factory receives the token read on the next line, separate
            // from any earlier attempt's token.
            CancelEndpointCreation();

            var endpoint = endpointFactory.CreateEndpoint(endpointCreationTokenSource.Token);
            // The continuation runs on the default scheduler, not the caller's thread, and is
            // skipped if the creation task ends canceled or if the token is canceled before the
            // continuation starts.
            endpoint.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // GetBaseException unwraps the AggregateException so the log and status show
                    // the innermost error.
                    var e = t.Exception.GetBaseException();
                    Log.With("StreamingService-" + ServiceId, nameof(CreateEndpoint)).Write("Failed to construct a streaming service endpoint.", e);
                    CancelRetryTimer();
                    // The retry calls CreateEndpoint again with the same factory after
                    // kRetryTimeout; each further failure replaces the timer, so attempts repeat
                    // every 60 seconds until one succeeds or the timer is cancelled.
                    endpointCreationRetryTimer = new SafeTimer(() => CreateEndpoint(endpointFactory));
                    endpointCreationRetryTimer.FireIn(kRetryTimeout);
                    MoveToState(EStreamingServiceState.UPLoginError, StatusLocalisation.LoginErrorWithRetry(e.Message));
                }
                else
                {
                    // The endpoint is published before the Available state, and the status names
                    // the username last seen by the watcher from StartWatchingForUsernameChanges,
                    // which is null if that source has not emitted yet.
                    observableEndpoint.OnNext(t.Result);
                    MoveToState(EStreamingServiceState.Available, StatusLocalisation.Authenticated(currentUsernameValue));
                }

            }, endpointCreationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
        void CancelRetryTimer()
        {
            if (endpointCreationRetryTimer != null)
            {
                endpointCreationRetryTimer.Cancel();
                endpointCreationRetryTimer.Dispose();

                endpointCreationRetryTimer = null;
            }
        }

        /// <summary>
        /// The latest username is cached in a field so Authenticated can be built synchronously
        /// inside the continuation; the subscription is disposed in Dispose.
        /// </summary>
        protected void StartWatchingForUsernameChanges() => currentUsernameWatcher = CurrentUsername.Subscribe(x => currentUsernameValue = x);

        /// <summary>
        /// Returns true only for states not listed below, such as Available, letting the caller
        /// carry on; each listed state publishes its own service state and returns false.
        /// </summary>
        protected bool CheckDeviceSupportsService(EDeviceSupportState state)
        {
            switch (state)
            {
                case EDeviceSupportState.NoRoom:
                    MoveToState(EStreamingServiceState.Busy, StatusLocalisation.WaitingForRoom());
                    break;
                case EDeviceSupportState.NoSource:
                    MoveToState(EStreamingServiceState.Disabled, StatusLocalisation.PlaylistSourceUnavailable());
                    break;
                case EDeviceSupportState.NoFirmwareSupport:
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.Unsupported());
                    break;
                case EDeviceSupportState.NotAssociated:
                    MoveToState(EStreamingServiceState.NotAssociated, StatusLocalisation.NotAssociated());
                    break;
                default:
                    return true;
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) releases all managed resources, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The retry timer goes first so no retry can start a new creation while the rest
                // is torn down.
                CancelRetryTimer();

                CancelEndpointCreation();
                endpointCreationTokenSource.Dispose();

                if (observableEndpoint.Value != null)
                {
                    observableEndpoint.Value.Dispose();
                }

                // Null if StartWatchingForUsernameChanges was never called.
                currentUsernameWatcher?.Dispose();

                observableCombinedState.Dispose();
                observableEndpoint.Dispose();
            }
        }
    }
}
