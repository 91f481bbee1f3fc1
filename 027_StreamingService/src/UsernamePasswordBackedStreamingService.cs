/*
 * Runs a username/password streaming service on the same pattern as the OAuth-backed one:
 * capability changes swap a credentials subscription, and CombineLatest over capability, enabled
 * flag and login state drives OnStateChanged, which publishes the service state and creates an
 * endpoint once logged in. Here the credentials subscription arrives asynchronously through a
 * callback from the device's credentials service, so a ResetableCancellationTokenSource marks
 * which request is still current. The handler is built from the construction params, including the
 * login and logout hooks and the credential data transform.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;
using System.Reactive.Linq;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    public delegate void UsernamePasswordBackedEndpointFactory(
        IPasswordCredentials credentials,
        ICredentialsServiceSubscription subscription,
        CancellationToken cancellationToken,
        Action<IProxyMediaEndpoint> successCallback,
        Action<Exception> failureCallback);
    class UsernamePasswordBackedStreamingService : StreamingServiceBase
    {
        readonly CredentialsServiceCapabilityWatcher deviceCapabilityWatcher;
        readonly System.IDisposable capabilityStateWatcher;

        /// <summary>
        /// Reset on every capability change; the token captured for a Create request shows whether
        /// a later change has happened since.
        /// </summary>
        readonly ResetableCancellationTokenSource cancellationTokenSource;

        readonly System.Reactive.Subjects.BehaviorSubject<ICredentialsServiceSubscription> observableSubscription;

        readonly UsernamePasswordStreamingServiceHandler handler;

        readonly System.IDisposable stateWatcher;

        /// <summary>
        /// True only while a subscription from the credentials service is published.
        /// </summary>
        readonly System.Reactive.Subjects.BehaviorSubject<bool> observableSupportsLogin;

        /// <summary>
        /// Last combined state acted on; null until the first emission.
        /// </summary>
        private CombinedComponentState currentState = null;

        public UsernamePasswordBackedStreamingService(
            meldaTo.ILog log,
            IObservable<IStandardRoom> observableRoom,
            SourceSelectionPolicyDelegate sourceSelectionPolicy,
            UsernamePasswordBackedStreamingServiceConstructionParams constructionParams)
            : base(log, constructionParams)
        {
            cancellationTokenSource = new ResetableCancellationTokenSource();
            observableSupportsLogin = new System.Reactive.Subjects.BehaviorSubject<bool>(false);

            observableSubscription = new System.Reactive.Subjects.BehaviorSubject<ICredentialsServiceSubscription>(null);

            deviceCapabilityWatcher = new CredentialsServiceCapabilityWatcher(log, observableRoom, sourceSelectionPolicy);
            // The capability state is subscribed here and again in the CombineLatest below.
            capabilityStateWatcher = deviceCapabilityWatcher.State.Subscribe(OnCapabilityStateChanged);

            // CredentialsVerifierFactory is invoked here, exactly once, so it has to be set before
            // construction; its default is null.
            handler = new UsernamePasswordStreamingServiceHandler(
                log,
                constructionParams.CredentialsVerifierFactory(),
                null,
                endpointFactory: constructionParams.EndpointFactory,
                obfuscateDSCredentialData: constructionParams.DSCredentialDataObfuscator,
                onSuccessfulLogin: constructionParams.OnSuccessfulLogin,
                onSuccessfulLogout: constructionParams.OnSuccessfulLogout,
                observableSubscription);
            // Emits only after all three sources have produced a value, then on any change of any
            // of them.
            stateWatcher = Observable.CombineLatest(
                deviceCapabilityWatcher.State,
                handler.EnabledState,
                handler.State,
                (dvState, enabledState, state) => new CombinedComponentState(dvState, enabledState, state))
                .Subscribe(OnStateChanged);

            // Placed after the handler assignment because the base class subscribes to
            // CurrentUsername, which reads handler.
            StartWatchingForUsernameChanges();
        }


        public override IObservable<EDeviceSupportState> DeviceSupportState => deviceCapabilityWatcher.State;

        public override IObservable<bool> SupportsUsernamePasswordLogin => observableSupportsLogin;
        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod => Observable.Return(EPreferredLoginMethod.UsernamePassword);

        public override IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler => handler;
        public override IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState => handler.State;
        public override IObservable<string> CurrentUsername => handler.CurrentUsername;

        public override Task Logout() => handler.Logout();

        void OnCapabilityStateChanged(EDeviceSupportState state)
        {
            // Reset comes before the new token is read, so each Create request holds the token of
            // its own capability change.
            cancellationTokenSource.Reset();

            var existingSubscription = observableSubscription.Value;

            // Withdraw, then dispose: observers see false and null before the old subscription is
            // disposed.
            observableSupportsLogin.OnNext(false);
            observableSubscription.OnNext(null);
            existingSubscription?.Dispose();

            // A NoSource state, or Available without a credentials service, leaves login
            // unsupported and the subscription null.
            if (state == EDeviceSupportState.Available && deviceCapabilityWatcher.HasCredentialsService)
            {
                var token = cancellationTokenSource.Token;
                deviceCapabilityWatcher.CredentialsService.Create(ServiceId, subscription =>
                {
                    // The callback can arrive after another capability change; a subscription
                    // whose token has been canceled by then is disposed instead of published, so a
                    // stale one never replaces the current value.
                    if (token.IsCancellationRequested)
                    {
                        subscription.Dispose();
                    }
                    else
                    {
                        // The 'as' cast turns a subscription of another type into null, which
                        // fails the assert.
                        var credDevService = subscription as ICredentialsServiceSubscription;
                        Do.Assert(credDevService != null, "Null or wrong type of subscription");

                        observableSupportsLogin.OnNext(true);
                        observableSubscription.OnNext(credDevService);
                    }
                });
            }
        }

        void OnStateChanged(CombinedComponentState state)
        {
            try
            {
                // Identical triples are ignored so a working endpoint or pending creation is kept;
                // the first call always proceeds because Equals against null returns false.
                if (state.Equals(currentState))
                {
                    return;
                }

                currentState = state;

                // Any real change drops a pending creation and the current endpoint before the new
                // state is chosen.
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                if (!CheckDeviceSupportsService(state.DeviceSupportState))
                {
                    return;
                }

                // NotSupported wins over the enabled flag; device problems were already handled by
                // CheckDeviceSupportsService.
                if (state.LoginState == EUsernamePasswordLoginState.NotSupported)
                {
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.Unsupported());
                }
                else if (!state.IsServiceEnabled)
                {
                    MoveToState(EStreamingServiceState.Disabled, StatusLocalisation.ServiceDisabled());
                }
                else
                {
                    switch (state.LoginState)
                    {
                        // The handler serves as the endpoint factory; the base class publishes
                        // Available with the username after success, or retries every 60 seconds
                        // after failure.
                        case EUsernamePasswordLoginState.LoggedIn:
                            CreateEndpoint(handler);
                            break;
                        // NoDetails and InvalidDetails share the UPLogin state and differ only in
                        // the message; Waiting and LoggingIn both map to Busy.
                        case EUsernamePasswordLoginState.NoDetails:
                            MoveToState(EStreamingServiceState.UPLogin, StatusLocalisation.NotLoggedIn());
                            break;
                        case EUsernamePasswordLoginState.InvalidDetails:
                            MoveToState(EStreamingServiceState.UPLogin, StatusLocalisation.InvalidLogin());
                            break;
                        case EUsernamePasswordLoginState.Waiting:
                        case EUsernamePasswordLoginState.LoggingIn:
                            MoveToState(EStreamingServiceState.Busy, StatusLocalisation.LoggingIn());
                            break;
                        case EUsernamePasswordLoginState.LoginError:
                            // Passes string.Empty as the error text, unlike the base class's
                            // creation retry path, which passes the exception message.
                            MoveToState(EStreamingServiceState.UPLoginError, StatusLocalisation.LoginError(string.Empty));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and shown as Busy with an internal-error message instead of
                // propagating into the observable pipeline.
                Log.With("StreamingService", nameof(OnStateChanged)).Write("Failed to calculate state changes. Something went wrong internally.", e);
                MoveToState(EStreamingServiceState.Busy, StatusLocalisation.InternalError());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                // The token source is disposed after endpoint work stops and before the
                // subscription is withdrawn and disposed.
                cancellationTokenSource.Dispose();

                var currentSubscription = observableSubscription.Value;

                if (currentSubscription != null)
                {
                    observableSubscription.OnNext(null);
                    currentSubscription.Dispose();
                }

                // Subscriptions end before their sources: stateWatcher before handler and
                // capabilityStateWatcher before deviceCapabilityWatcher; base.Dispose runs last.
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
        /// Value snapshot of the three CombineLatest inputs, compared field by field to filter
        /// repeats.
        /// </summary>
        class CombinedComponentState : IEquatable<CombinedComponentState>
        {
            public CombinedComponentState(EDeviceSupportState deviceSupportState, bool isServiceEnabled, EUsernamePasswordLoginState loginState)
            {
                DeviceSupportState = deviceSupportState;
                IsServiceEnabled = isServiceEnabled;
                LoginState = loginState;
            }

            public EDeviceSupportState DeviceSupportState { get; }
            public bool IsServiceEnabled { get; }
            public EUsernamePasswordLoginState LoginState { get; }

            public bool Equals(CombinedComponentState other)
            {
                if (other == null)
                    return false;

                return DeviceSupportState == other.DeviceSupportState
                    && IsServiceEnabled == other.IsServiceEnabled
                    && LoginState == other.LoginState;
            }
        }
    }
}
