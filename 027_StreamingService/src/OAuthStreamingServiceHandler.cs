/*
 * Tracks the OAuth credentials for one streaming service id and publishes them as login state,
 * enabled flag and username. Each subscription from the subscription observable replaces the
 * credentials watcher, whose callback maps the credentials' flags and token state onto those
 * observables. Login-flow calls go to an IOAuthLogin from the factory, token and logout calls go
 * to the current subscription, and endpoint creation wraps a callback-style factory in a task.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using meldaTo;

using CyreTro.Os.App;

using StreamingService.OAuth;

namespace StreamingService
{
    internal class OAuthStreamingServiceHandler : IOAuthHandlerInternal, IOAuthStreamingServiceHandler, IServiceEnabledWatcher, IStreamingServiceEndpointFactory, IDisposable
    {
        public OAuthStreamingServiceHandler(ILog log, string serviceId, IOAuthFactory oauthFactory, IObservable<bool> verboseLogging, OAuthBackedEndpointFactory endpointFactory, IObservable<IOAuthCredentialsSubscription> subscription)
        {
            this.log = log;
            this.serviceId = serviceId;
            this.endpointFactory = endpointFactory;

            // Left null when the factory does not support this service id; CookieDomains,
            // GetLoginUrl, BeginLimitedInputFlow and TryParseRedirectUrl all forward to it.
            oauthLogin = oauthFactory.IsServiceSupported(this.serviceId) ? oauthFactory.CreateLogin(this.serviceId) : null;

            cancellationTokenSource = new CancellationTokenSource();

            observableEnabled = new BehaviorSubject<bool>(false);
            observableUsername = new BehaviorSubject<string>(string.Empty);
            observableState = new BehaviorSubject<EOAuthLoginState>(EOAuthLoginState.NoToken);

            // Subscribed only after the subjects and token source exist, because
            // OnSubscriptionChanged uses them and runs inside Subscribe if the source emits at
            // once.
            subscriptionWatcher = subscription.Subscribe(this.OnSubscriptionChanged);

            if (verboseLogging != null)
            {
                verboseLoggingWatcher = verboseLogging.Subscribe(v => this.VerboseLogging = v);
            }
        }

        #region IOAuthHandler Members

        public IObservable<EOAuthLoginState> State => observableState;
        public IObservable<string> CurrentUsername => observableUsername;

        public IEnumerable<string> CookieDomains => oauthLogin.CookieDomains;

        public string GetLoginUrl()
        {
            return oauthLogin.GetLoginUrl();
        }

        public Task<LimitedInputFlowDetails> BeginLimitedInputFlow()
        {
            return oauthLogin.BeginLimitedInputFlow();
        }

        public RedirectUrlDetails TryParseRedirectUrl(Uri uri)
        {
            return oauthLogin.TryParseRedirectUrl(uri);
        }

        public Task Logout()
        {
            // These token operations need a subscription delivered through OnSubscriptionChanged,
            // and act on whichever one is current at call time.
            Do.Assert(currentSubscription != null, "Subscription unavailable.");
            return currentSubscription.Clear();
        }

        public Task SetLongLivedToken(string tokenId, string refreshToken)
        {
            Do.Assert(currentSubscription != null, "Subscription unavailable.");
            return currentSubscription.SetLongLivedToken(tokenId, refreshToken);
        }

        public Task ForceRefreshToken()
        {
            Do.Assert(currentSubscription != null, "Subscription unavailable.");

            // Clears the published login before asking for the token, so observers see Waiting
            // with no user until OnCredentialsChanged next publishes the resulting credentials.
            observableEnabled.OnNext(false);
            observableUsername.OnNext(string.Empty);
            observableState.OnNext(EOAuthLoginState.Waiting);

            return currentSubscription.GetAccessToken(CancellationToken.None, true);
        }

        #endregion

        #region IServiceEnabledWatcher Members

        public IObservable<bool> EnabledState => observableEnabled;

        public Task Enable()
        {
            // OAuth services are never enabled through this interface; the returned task is always
            // faulted with NotSupportedException.
            return Task.FromException(new NotSupportedException("Enabling service is not supported with OAuth."));
        }

        #endregion

        #region IStreamingServiceEndpointFactory Members

        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            Do.Assert(currentCredentials != null, "Attempting to create an endpoint without credentials.");
            Do.Assert(currentSubscription != null, "Attempting to create an endpoint with no subscription.");

            // Bridges the callback-based endpoint factory to a task: whichever of success, error
            // or token cancellation comes first settles it, and the Try setters turn the later
            // ones into no-ops, so cancelling before the factory calls back gives a cancelled task
            // and a later endpoint is dropped.
            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            System.Threading.CancellationTokenRegistration cancellationWatcher = cancellationToken.Register(() => tcs.TrySetCanceled());

            endpointFactory(currentCredentials, currentSubscription, cancellationToken, ep => tcs.TrySetResult(ep),
                ex => tcs.TrySetException(ex));
            // Releases the cancellation registration once the task completes in any way.
            tcs.Task.ContinueWith(_ => cancellationWatcher.Dispose());

            return tcs.Task;
        }

        #endregion

        #region IDisposable Members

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

            // Cancelled first; OnSubscriptionChanged checks this flag and then only drops the
            // credentials watcher without publishing anything.
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();

            // Both watchers are released before the subjects are disposed, so no further updates
            // are routed into them.
            subscriptionWatcher.Dispose();
            credentialsWatcher?.Dispose();
            credentialsWatcher = null;

            observableState.Dispose();
            observableEnabled.Dispose();
            observableUsername.Dispose();
        }

        #endregion

        private bool VerboseLogging { get; set; }

        private void OnSubscriptionChanged(IOAuthCredentialsSubscription subscription)
        {
            // The previous credentials watcher is dropped before anything else, even once disposal
            // has begun, so at most one watcher is live at a time.
            credentialsWatcher?.Dispose();
            credentialsWatcher = null;

            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            currentSubscription = subscription;
            // A null subscription means none is available: publish Waiting, disabled and no
            // username, and leave no credentials watcher.
            if (currentSubscription == null)
            {
                observableState.OnNext(EOAuthLoginState.Waiting);
                observableEnabled.OnNext(false);
                observableUsername.OnNext(string.Empty);

                return;
            }

            credentialsWatcher = currentSubscription.Credentials.CreateWatcher(this.OnCredentialsChanged);
        }

        private void OnCredentialsChanged(ICredentials credentials)
        {
            Do.Assert(credentials is IOAuthCredentials, "Invalid type of credentials.");
            currentCredentials = credentials as IOAuthCredentials;

            LogCredentials(currentCredentials);

            // Checks run in the order Active, Available, Enabled, and the first that fails decides
            // the state: inactive or disabled gives Waiting, unavailable gives NotSupported, and
            // each clears Enabled and the username.
            if (!currentCredentials.Active)
            {
                observableState.OnNext(EOAuthLoginState.Waiting);
                observableEnabled.OnNext(false);
                observableUsername.OnNext(string.Empty);
                return;
            }

            if (!currentCredentials.Available)
            {
                observableEnabled.OnNext(false);
                observableUsername.OnNext(string.Empty);
                observableState.OnNext(EOAuthLoginState.NotSupported);
                return;
            }

            if (!currentCredentials.Enabled)
            {
                observableEnabled.OnNext(false);
                observableUsername.OnNext(string.Empty);
                observableState.OnNext(EOAuthLoginState.Waiting);
                return;
            }

            observableEnabled.OnNext(true);
            observableUsername.OnNext(currentCredentials.Username);

            // A refresh in progress counts as LoggedIn; any other token state hits default and
            // keeps the previous login state, so Waiting can stay Waiting while Enabled is already
            // true.
            switch (currentCredentials.TokenState)
            {
                case EOAuthTokenState.NoToken:
                    observableState.OnNext(EOAuthLoginState.NoToken);
                    break;

                case EOAuthTokenState.TokenExpired:
                    observableState.OnNext(EOAuthLoginState.TokenExpired);
                    break;

                case EOAuthTokenState.TokenRefreshInProgress:
                case EOAuthTokenState.TokenPresent:
                    observableState.OnNext(EOAuthLoginState.LoggedIn);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Writes on every credentials change, whatever the VerboseLogging flag, and includes the
        /// username.
        /// </summary>
        private void LogCredentials(IOAuthCredentials credentials)
        {
            string credInfo = $"credentials: Active:{credentials.Active}, Available:{credentials.Available}, " +
                              $"Enabled:{credentials.Enabled}, TokenState:{credentials.TokenState}, " +
                              $"Username:{credentials.Username}";
            log.With(nameof(OAuthStreamingServiceHandler), nameof(LogCredentials)).Write(credInfo);
        }

        private readonly ILog log;
        private readonly string serviceId;
        private readonly OAuth.IOAuthLogin oauthLogin;
        private readonly IDisposable subscriptionWatcher;
        private readonly IDisposable verboseLoggingWatcher;

        private readonly BehaviorSubject<bool> observableEnabled;
        private readonly BehaviorSubject<string> observableUsername;
        private readonly OAuthBackedEndpointFactory endpointFactory;
        private readonly CancellationTokenSource cancellationTokenSource;

        private readonly BehaviorSubject<EOAuthLoginState> observableState;

        private IDisposable credentialsWatcher;

        /// <summary>
        /// Last credentials and subscription seen; read by CreateEndpoint and the token methods.
        /// </summary>
        private IOAuthCredentials currentCredentials;
        private IOAuthCredentialsSubscription currentSubscription;
    }
}
