/*
 * Runs an OAuth-based streaming service by merging three observable inputs: the device capability
 * state, the handler's enabled flag and its OAuth login state. A capability change swaps the
 * credentials subscription published through observableSubscription, which the handler receives at
 * construction. The handler's login state flows back into OnStateChanged, which maps the combined
 * state onto the base class's published service state and creates an endpoint once logged in.
 * Construction order matters: the capability watcher and subjects exist before the handler, and
 * username watching starts only after the handler is assigned.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;
using ohl = meldaTo;
using CyreTro.MediaEndpoint.Support;
using StreamingService.OAuth;

namespace StreamingService
{
    /// <summary>
    /// Like the username/password factory, creation reports through callbacks, and the token lets
    /// a superseded creation be abandoned.
    /// </summary>
    public delegate void OAuthBackedEndpointFactory(
        IOAuthCredentials credentials,
        IOAuthCredentialsSubscription subscription,
        System.Threading.CancellationToken cancellationToken,
        Action<IProxyMediaEndpoint> successCallback,
        Action<Exception> failureCallback);

    class OAuthBackedStreamingService : StreamingServiceBase
    {
        private readonly OAuthServiceCapabilityWatcher deviceCapabilityWatcher;
        private readonly System.IDisposable capabilityStateWatcher;

        /// <summary>
        /// Holds the current credentials subscription, or null when the device offers no usable
        /// OAuth service; being a BehaviorSubject, it hands any new subscriber the current value at
        /// once.
        /// </summary>
        private readonly System.Reactive.Subjects.BehaviorSubject<IOAuthCredentialsSubscription> observableSubscription;

        private readonly OAuthStreamingServiceHandler handler;

        private readonly System.IDisposable stateWatcher;

        /// <summary>
        /// Starts false and turns true only while a subscription for ServiceId is published.
        /// </summary>
        private readonly System.Reactive.Subjects.BehaviorSubject<bool> observableSupportsLogin;

        private readonly IOAuthFactory oauthFactory;

        /// <summary>
        /// Last combined state acted on; null until the first emission, so that first emission is
        /// never treated as a repeat.
        /// </summary>
        private CombinedComponentState currentState = null;

        public OAuthBackedStreamingService(
            ohl.ILog log,
            IOAuthFactory oauthFactory,
            IObservable<IStandardRoom> observableRoom,
            SourceSelectionPolicyDelegate sourceSelectionPolicy,
            OAuthBackedStreamingServiceConstructionParams constructionParams)
            : base(log, constructionParams)
        {
            this.oauthFactory = oauthFactory;
            deviceCapabilityWatcher = new OAuthServiceCapabilityWatcher(log, observableRoom, sourceSelectionPolicy);
            observableSubscription = new System.Reactive.Subjects.BehaviorSubject<IOAuthCredentialsSubscription>(null);
            observableSupportsLogin = new System.Reactive.Subjects.BehaviorSubject<bool>(false);

            // The capability state is subscribed twice: here to swap the credentials subscription,
            // and again in the CombineLatest below to drive the service state.
            capabilityStateWatcher = deviceCapabilityWatcher.State.Subscribe(OnCapabilityStateChanged);

            handler = new OAuthStreamingServiceHandler(
                log,
                ServiceId,
                oauthFactory,
                null,
                endpointFactory: constructionParams.EndpointFactory,
                observableSubscription);

            // CombineLatest emits nothing until each of the three sources has produced a value,
            // then emits on every change of any one of them, carrying the latest value of all
            // three.
            stateWatcher = Observable.CombineLatest(
                deviceCapabilityWatcher.State,
                handler.EnabledState,
                handler.State,
                (dvState, enabledState, loginState) => new CombinedComponentState(dvState, enabledState, loginState))
                .Subscribe(OnStateChanged);


            // Must follow the handler assignment, because the base class subscribes to
            // CurrentUsername, which reads handler.
            StartWatchingForUsernameChanges();
        }


        public override IObservable<EDeviceSupportState> DeviceSupportState => deviceCapabilityWatcher.State;

        public override IObservable<bool> SupportsOAuthLogin => observableSupportsLogin;
        /// <summary>
        /// Always OAuth, as a one-value observable that then completes.
        /// </summary>
        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod => Observable.Return(EPreferredLoginMethod.OAuth);

        public override IOAuthStreamingServiceHandler OAuthHandler => handler;
        public override IObservable<EOAuthLoginState> OAuthLoginState => handler.State;
        
        public override IObservable<string> CurrentUsername => handler.CurrentUsername;

        public override Task Logout() => handler.Logout();

        void OnCapabilityStateChanged(EDeviceSupportState state)
        {
            // The old subscription is read first, withdrawn from observers (false, then null), and
            // only then disposed, so observers never see a disposed subscription as current.
            var existingSubscription = observableSubscription.Value;

            observableSupportsLogin.OnNext(false);
            observableSubscription.OnNext(null);
            existingSubscription?.Dispose();

            // A new subscription is made only when the device is Available, has an OAuth service,
            // and lists ServiceId among its supported ids; a NoRoom state, or a device listing
            // only other ids, leaves login unsupported and the subscription null.
            if (state == EDeviceSupportState.Available
                && deviceCapabilityWatcher.HasOAuthService)
            {
                var oauthsConsumer = deviceCapabilityWatcher.OAuthService;

                bool ourOauthServiceSupported = oauthsConsumer.SupportedServiceIds.Contains(ServiceId);

                if (ourOauthServiceSupported)
                {
                    // The result is cast with 'as', so a factory returning another type yields
                    // null and fails the assert.
                    var newSubscription = oauthFactory.CreateCredentialsSubscription(
                        ServiceId,
                        deviceCapabilityWatcher.OAuthService) as IOAuthCredentialsSubscription;
                    Do.Assert(newSubscription != null, "Failed to construct the subscruption of a desired type");

                    // The flag is raised before the subscription is published, the reverse of the
                    // teardown order above.
                    observableSupportsLogin.OnNext(true);
                    observableSubscription.OnNext(newSubscription);
                }
            }
        }

        void OnStateChanged(CombinedComponentState state)
        {
            try
            {
                // Repeats of an identical triple are dropped, so an existing endpoint or pending
                // creation survives re-emissions; Equals against the initial null currentState
                // returns false.
                if (state.Equals(currentState))
                {
                    return;
                }

                currentState = state;

                // Every real change discards any pending creation and the current endpoint before
                // the new state is decided, so a LoggedIn state always gets a freshly created
                // endpoint.
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                // Device problems take priority: when CheckDeviceSupportsService returns false it
                // has already published a state.
                if (!CheckDeviceSupportsService(state.DeviceSupportState))
                {
                    return;
                }

                // NotSupported is checked before the enabled flag, so an unsupported service
                // reports Unsupported even when it is also disabled.
                if (state.OAuthState == EOAuthLoginState.NotSupported)
                {
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.Unsupported());
                }
                else if (!state.IsServiceEnabled)
                {
                    MoveToState(EStreamingServiceState.Disabled, StatusLocalisation.ServiceDisabled());
                }
                else
                {
                    switch (state.OAuthState)
                    {
                        case EOAuthLoginState.Waiting:
                            MoveToState(EStreamingServiceState.Busy, StatusLocalisation.LoggingIn());
                            break;
                        case EOAuthLoginState.NoToken:
                            MoveToState(EStreamingServiceState.OAuthLogin, StatusLocalisation.OAuthNotLoggedIn());
                            break;
                        case EOAuthLoginState.TokenExpired:
                            MoveToState(EStreamingServiceState.OAuthLoginError, StatusLocalisation.OAuthTokenExpired());
                            break;
                        case EOAuthLoginState.LoggedIn:
                            // The handler doubles as the endpoint factory; the base class
                            // publishes Available with the current username once creation
                            // succeeds.
                            CreateEndpoint(handler);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception anywhere above is logged and shown as a Busy state with an
                // internal-error message instead of escaping into the observable pipeline that
                // invoked this method.
                Log.With("StreamingService", nameof(OnStateChanged)).Write("Failed to calculate state changes. Something went wrong internally.", e);
                MoveToState(EStreamingServiceState.Busy, StatusLocalisation.InternalError());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Endpoint work stops first, then the subscription is withdrawn before it is
                // disposed, mirroring OnCapabilityStateChanged.
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                var currentSubscription = observableSubscription.Value;

                if (currentSubscription != null)
                {
                    observableSubscription.OnNext(null);
                    currentSubscription.Dispose();
                }

                // stateWatcher goes before handler and capabilityStateWatcher before
                // deviceCapabilityWatcher, ending each subscription before its source is disposed;
                // base.Dispose runs last because the state and endpoint subjects live there.
                stateWatcher.Dispose();
                handler.Dispose();

                observableSubscription.Dispose();
                capabilityStateWatcher.Dispose();
                deviceCapabilityWatcher.Dispose();

               
                observableSupportsLogin.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Snapshot of the three CombineLatest inputs with value equality over all three fields,
        /// used to filter repeats in OnStateChanged.
        /// </summary>
        class CombinedComponentState : IEquatable<CombinedComponentState>
        {
            public CombinedComponentState(EDeviceSupportState deviceSupportState, bool isServiceEnabled, EOAuthLoginState oauthState)
            {
                DeviceSupportState = deviceSupportState;
                IsServiceEnabled = isServiceEnabled;
                OAuthState = oauthState;
            }

            public EDeviceSupportState DeviceSupportState { get; }
            public bool IsServiceEnabled { get; }
            public EOAuthLoginState OAuthState { get; }

            public bool Equals(CombinedComponentState other)
            {
                if (other == null)
                    return false;

                return DeviceSupportState == other.DeviceSupportState
                    && IsServiceEnabled == other.IsServiceEnabled
                    && OAuthState == other.OAuthState;
            }
        }
    }
}
