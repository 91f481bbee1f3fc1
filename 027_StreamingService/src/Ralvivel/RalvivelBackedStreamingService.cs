/*
 * Runs one Ralvivel-backed streaming service from two inputs: the device capability watcher and
 * the Ralvivel client's state. CombineLatest pairs their latest values, and each pair is scheduled
 * onto the watchable thread. There OnStateChanged drops repeats, tears down any endpoint and sets
 * a new service state through the base class. Only the username and password path is handled, so a
 * service configured for OAuth reports itself unsupported. The service disposes the client and
 * watcher it was given.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Ralvivel;
using Ralvivel.MediaEndpoint;

using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace StreamingService.Ralvivel
{
    /// <summary>
    /// Combines device support with the Ralvivel client's state to drive the service state and to
    /// create the media endpoint once a valid login exists.
    /// </summary>
    internal class RalvivelBackedStreamingService : StreamingServiceBase
    {
        private readonly RalvivelLoginHandler handler;

        /// <summary>
        /// Called with ServiceId after a logout task completes without fault or cancellation.
        /// </summary>
        private readonly Func<string, Task> onSuccessfulLogout;

        private readonly IDeviceCapabilityWatcher deviceCapabilityWatcher;

        private readonly IWatchableThread thread;

        private readonly global::Ralvivel.IRalvivelClient ralvivelClient;

        /// <summary>
        /// Subscription to the combined state stream. Disposing it stops new state pairs from being
        /// scheduled.
        /// </summary>
        private readonly IDisposable stateSubscription;

        /// <summary>
        /// Passed to every ScheduleWhenNotDisposed call and disposed in Dispose.
        /// </summary>
        private readonly DisposeHandler disposeHandler;

        private readonly IMediaEndpointPlaylistManager playlistManager;

        private readonly IMediaEndpointPlaylistsChecker playlistChecker;

        /// <summary>
        /// The last state pair acted on. It is null until the first pair arrives, so that first
        /// pair never compares equal.
        /// </summary>
        private CombinedInternalState currentState;

        public RalvivelBackedStreamingService(string serviceId,
                                             string ralvivelServiceId,
                                             ILog log,
                                             IWatchableThread thread,
                                             IMediaEndpointPlaylistManager playlistManager,
                                             RalvivelBackedStreamingServiceConstructionParams constructionParams,
                                             global::Ralvivel.IRalvivelClient ralvivelClient,
                                             IDeviceCapabilityWatcher deviceCapabilityWatcher)
            : base(log, constructionParams)
        {
            this.thread = thread;
            this.ralvivelClient = ralvivelClient;
            this.playlistManager = playlistManager;
            this.deviceCapabilityWatcher = deviceCapabilityWatcher;
            this.onSuccessfulLogout = constructionParams.OnSuccessfulLogout;

            this.RalvivelServiceId = ralvivelServiceId;
            // Both flags come from one enum value, so at most one can be true, and None leaves
            // both false.
            this.IsOAuthLogin = constructionParams.ServiceLoginMethod == EPreferredLoginMethod.OAuth;
            this.IsUsernamePasswordLogin = constructionParams.ServiceLoginMethod == EPreferredLoginMethod.UsernamePassword;
            // Emits the configured method once and completes, so it never changes during the
            // service's lifetime.
            this.PreferredLoginMethod = Observable.Return(constructionParams.ServiceLoginMethod);

            this.disposeHandler = new DisposeHandler();
            this.currentState = null;

            // The playlist checker exists only when a manager was supplied, and Dispose
            // unregisters it under the same condition.
            if (this.playlistManager != null)
            {
                this.playlistChecker = new RalvivelPlaylistChecker(this.ServiceId, new TagManager());
                this.playlistManager.RegisterChecker(this.playlistChecker);
            }

            // we must set up handler before we set up state observable so we can create our endpoint
            this.handler = constructionParams.LoginHandlerFactory?.Invoke(this.ralvivelClient, constructionParams.UsernamePasswordBackedEndpointFactory)
                ?? new RalvivelLoginHandler(ralvivelClient, constructionParams.UsernamePasswordBackedEndpointFactory);

            // CombineLatest emits nothing until both the device state and the client state have
            // produced a value, then emits on every change of either.
            var combinedState =
                Observable.CombineLatest(deviceCapabilityWatcher.State,
                                         this.ralvivelClient.State,
                                         (deviceSupportState, ralvivelClientState) => new CombinedInternalState(deviceSupportState, ralvivelClientState));
            // Each pair is handed to the watchable thread rather than handled on the thread of the
            // source that emitted it.
            this.stateSubscription = combinedState.Subscribe(x => this.thread.ScheduleWhenNotDisposed(this.disposeHandler, () => this.OnStateChanged(x)));
        }

        public string RalvivelServiceId { get; }

        public override IObservable<EDeviceSupportState> DeviceSupportState => this.deviceCapabilityWatcher.State;

        #region IStreamingService

        public override IObservable<bool> SupportsOAuthLogin => Observable.Return(this.IsOAuthLogin);

        public override IObservable<bool> SupportsUsernamePasswordLogin => Observable.Return(this.IsUsernamePasswordLogin);

        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }

        public override IObservable<string> CurrentUsername => this.handler.CurrentUsername;

        public override IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler => this.handler;

        public override IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState => this.handler.State;

        public bool IsOAuthLogin { get; }

        public bool IsUsernamePasswordLogin { get; }

        /// <summary>
        /// Returns the handler's logout task itself, not the continuation, so callers do not wait
        /// for onSuccessfulLogout. The continuation runs only when the logout ran to completion.
        /// </summary>
        public override Task Logout()
        {
            var task = this.handler.Logout();
            task.ContinueWith(async _ => await this.onSuccessfulLogout?.Invoke(this.ServiceId), TaskContinuationOptions.OnlyOnRanToCompletion);            
            return task;
        }

        #endregion

        /// <summary>
        /// Example: the pair (Available, LoggedIn) with the username and password method reaches
        /// CreateEndpoint. A repeat of the same pair returns early and leaves that endpoint in
        /// place.
        /// </summary>
        private void OnStateChanged(CombinedInternalState newState)
        {
            try
            {
                if (newState.Equals(this.currentState))
                {
                    return;
                }

                this.currentState = newState;

                // Every accepted change cancels any pending endpoint creation and tears down the
                // current endpoint first. An endpoint is therefore rebuilt only when the newest
                // pair leads to LoggedIn.
                this.CancelEndpointCreation();
                this.TearDownCurrentEndpoint();

                switch (newState.DeviceSupportState)
                {
                    case EDeviceSupportState.NoRoom:
                        // NoRoom is reported as Busy with a waiting-for-room message.
                        this.MoveToState(EStreamingServiceState.Busy, this.StatusLocalisation.WaitingForRoom());
                        break;
                    case EDeviceSupportState.NoFirmwareSupport:
                        this.MoveToState(EStreamingServiceState.Unsupported, this.StatusLocalisation.Unsupported());
                        break;
                    case EDeviceSupportState.NotAssociated:
                        this.MoveToState(EStreamingServiceState.NotAssociated, this.StatusLocalisation.NotAssociated());
                        break;
                    // NoSource and Available both land here, so the login method and the client
                    // state decide the outcome.
                    default:
                        var method = this.ChooseLoginMethod();
                        switch (method)
                        {
                            case EPreferredLoginMethod.None:
                            case EPreferredLoginMethod.UsernamePassword:
                                this.OnInternalRalvivelStateChanged(newState.RalvivelClientState);
                                break;
                            // Only OAuth reaches this branch, and because this class maps only
                            // username and password client states, OAuth is reported as
                            // Unsupported.
                            default:
                                this.MoveToState(EStreamingServiceState.Unsupported, this.StatusLocalisation.Unsupported());
                                break;
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Failures are logged and not rethrown. Since currentState may already hold the
                // new pair, the same pair arriving again is ignored.
                this.Log.With($"RalvivelBackedStreamingService-{this.ServiceId}", "OnStateChanged").Write("Failed to update internal state for service.", ex);
            }
        }

        /// <summary>
        /// RefreshFailed becomes a login error, while RequiredLogin and InvalidDetails both become
        /// UPLogin with different messages. Any other client value leaves the service state
        /// unchanged, with no endpoint, because the endpoint was already torn down.
        /// </summary>
        private void OnInternalRalvivelStateChanged(ERalvivelServiceState ralvivelState)
        {
            switch (ralvivelState)
            {
                case ERalvivelServiceState.Unknown:
                case ERalvivelServiceState.Refreshing:
                    this.MoveToState(EStreamingServiceState.Busy, this.StatusLocalisation.Subscribing());
                    break;
                case ERalvivelServiceState.RefreshFailed:
                    this.MoveToState(EStreamingServiceState.UPLoginError, this.StatusLocalisation.InternalError());
                    break;
                case ERalvivelServiceState.RequiredLogin:
                    this.MoveToState(EStreamingServiceState.UPLogin, this.StatusLocalisation.NotLoggedIn());
                    break;
                case ERalvivelServiceState.InvalidDetails:
                    this.MoveToState(EStreamingServiceState.UPLogin, this.StatusLocalisation.InvalidLogin());
                    break;
                case ERalvivelServiceState.LoggedIn:
                    // The login handler also acts as the endpoint factory passed to the base
                    // class's CreateEndpoint.
                    this.CreateEndpoint(this.handler);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the method named by the two flags, or None when neither is set.
        /// </summary>
        private EPreferredLoginMethod ChooseLoginMethod()
        {
            if (this.IsOAuthLogin)
            {
                return EPreferredLoginMethod.OAuth;
            }

            if (this.IsUsernamePasswordLogin)
            {
                return EPreferredLoginMethod.UsernamePassword;
            }

            return EPreferredLoginMethod.None;
        }

        /// <summary>
        /// Endpoint work stops first, then scheduling and the subscription. The login handler is
        /// disposed before the client whose State it subscribes to.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CancelEndpointCreation();
                this.TearDownCurrentEndpoint();
                this.disposeHandler.Dispose();
                this.stateSubscription.Dispose();
                this.handler.Dispose();
                // The client and capability watcher passed to the constructor are disposed with
                // the service.
                this.ralvivelClient.Dispose();
                this.deviceCapabilityWatcher.Dispose();

                if (this.playlistManager != null && this.playlistChecker != null)
                {
                    this.playlistManager.UnRegisterChecker(this.playlistChecker);
                }
            }
        }

        /// <summary>
        /// Lets the construction params supply the handler; a null result from the factory also
        /// falls back to the default handler.
        /// </summary>
        public delegate RalvivelLoginHandler LoginHandlerFactory(global::Ralvivel.IRalvivelClient client, UsernamePasswordBackedEndpointFactory endpointFactory);

        /// <summary>
        /// Value pair used to drop repeated emissions: two instances are equal only when both the
        /// device support state and the client state match.
        /// </summary>
        private class CombinedInternalState : IEquatable<CombinedInternalState>
        {
            public CombinedInternalState(EDeviceSupportState deviceSupportState, ERalvivelServiceState ralvivelClientState)
            {
                this.DeviceSupportState = deviceSupportState;
                this.RalvivelClientState = ralvivelClientState;
            }

            public EDeviceSupportState DeviceSupportState { get; }

            public ERalvivelServiceState RalvivelClientState { get; }

            public bool Equals(CombinedInternalState other)
            {
                if (other == null)
                {
                    return false;
                }

                if (this.DeviceSupportState != other.DeviceSupportState)
                {
                    return false;
                }

                if (this.RalvivelClientState != other.RalvivelClientState)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
