/*
 * Holds one service's access and refresh tokens, refreshes the access token through the login
 * handler, and publishes its state as a watchable. A refresh can start from GetAccessToken when
 * the token is expired or forced, from the expiry timer, or at construction when only a refresh
 * token is known. DoRefreshToken merges concurrent requests into one running task. A successful
 * refresh goes through UpdateTokenDetails, which stores the new values, rearms the timer and
 * reports TokenPresent. Fields change under lockObject, state reports are scheduled on the
 * watchable thread, and refresh token changes are pushed on refreshTokenSubject.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    internal class OAuthToken : IOAuthToken
    {
        private readonly object lockObject;
        private readonly ILog log;
        private readonly SafeTimer expiryTimer;
        private readonly IWatchableThread thread;
        private readonly DisposeHandler disposeHandler;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Watchable<EOAuthTokenState> watchableTokenState;
        /// <summary>
        /// BehaviorSubject replays the latest refresh token to each new subscriber, starting with
        /// the initial one.
        /// </summary>
        private readonly BehaviorSubject<string> refreshTokenSubject;

        /// <summary>
        /// The running refresh task, handed to callers that arrive while FetchInProgress is set.
        /// </summary>
        private Task currentFetchTask;

        private OAuthToken(
            ILog log,
            IWatchableThread thread,
            IOAuthLoginHandler loginHandler,
            string serviceId,
            string tokenId,
            string initialRefreshToken,
            string initialAccessToken,
            string initialUsername)
        {
            this.log = log;
            this.thread = thread;
            this.loginHandler = loginHandler;

            ServiceId = serviceId;
            TokenId = tokenId;
            RefreshToken = initialRefreshToken;
            AccessToken = initialAccessToken;
            Username = initialUsername;

            lockObject = new object();

            disposeHandler = new DisposeHandler();
            expiryTimer = new SafeTimer(OnTimerExpired);

            cancellationTokenSource = new CancellationTokenSource();

            watchableTokenState = new Watchable<EOAuthTokenState>(
                thread,
                nameof(TokenState),
                EOAuthTokenState.NoToken);

            refreshTokenSubject = new BehaviorSubject<string>(initialRefreshToken);

            // A token built without an access token, as from stored details, starts expired so
            // that its first use triggers a refresh.
            TokenExpired = string.IsNullOrEmpty(initialAccessToken);
            FetchInProgress = false;
        }

        public OAuthToken(
            ILog log,
            IWatchableThread thread,
            IOAuthLoginHandler loginHandler,
            CyreTro.MediaEndpoint.Support.OAuthToken oAuthToken,
            string serviceId,
            string tokenId,
            string initialUsername) : this(
                log,
                thread,
                loginHandler,
                serviceId,
                tokenId,
                oAuthToken.RefreshToken,
                oAuthToken.AccessToken,
                initialUsername)
        {
            // A freshly issued token carries its access token, so it is marked valid and the timer
            // is started from its expiry.
            TokenExpired = false;

            UpdateTokenDetails(oAuthToken, initialUsername);
            UpdateTokenState();
        }

        public OAuthToken(
            ILog log,
            IWatchableThread thread,
            IOAuthLoginHandler loginHandler,
            OAuthTokenDetails details) : this(
                log,
                thread,
                loginHandler,
                details.ServiceId,
                details.TokenId,
                details.RefreshToken,
                null,
                details.Username)
        {
            // Details carry no access token, so this call starts a refresh straight away.
            UpdateTokenState();
        }

        public IObservable<string> RefreshTokenSubject => refreshTokenSubject;
        public string ServiceId { get; }
        public string Username { get; private set; }
        public string TokenId { get; private set; }
        public IWatchable<EOAuthTokenState> TokenState => watchableTokenState;
        /// <summary>
        /// Publicly settable, but a change made through this setter is not pushed on
        /// refreshTokenSubject.
        /// </summary>
        public string RefreshToken { get; set; }
        private string AccessToken { get; set; }
        private bool TokenExpired { get; set; }
        private bool FetchInProgress { get; set; }

        public Task<string> GetAccessToken(CancellationToken cancellationToken, bool forceRefresh = false)
        {
            var subLog = log.With(nameof(OAuthToken), nameof(GetAccessToken));

            lock (lockObject)
            {
                // The expiry timer does not set TokenExpired, so after it fires this still returns
                // the cached access token until the refresh replaces it.
                if (!TokenExpired && !forceRefresh)
                {
                    subLog.Write(ServiceId + " => " + "Token valid, returning happily.");
                    return Task.FromResult(AccessToken);
                }

                subLog.Write(forceRefresh 
                    ? ServiceId + " => " + "Force refresh of token..." 
                    : ServiceId + " => " + "Token has expired. Attempting to refresh...");

                // Start a token refresh, but sent the task subscriber to await the attempt to
                // refresh the access token.
                var future = DoRefreshToken();

                // This continuation runs whether the refresh succeeded, failed or was cancelled,
                // and returns whatever AccessToken holds at that point; after a failure that is
                // the earlier value.
                return future.ContinueWith(_ =>
                {
                    lock (lockObject)
                    {
                        return AccessToken;
                    }
                });
            }
        }

        public Task Clear()
        {
            log.With(nameof(OAuthToken), nameof(Clear)).Write(ServiceId + " => " + "Token cleared.");

            lock (lockObject)
            {
                // With the refresh token emptied, the next refresh request sends an empty value to
                // the handler.
                Username = string.Empty;
                AccessToken = string.Empty;
                RefreshToken = string.Empty;

                TokenExpired = true;

                expiryTimer.Cancel();
            }

            // Next call to getAccessToken should actually call DoRefreshToken()
            refreshTokenSubject.OnNext(RefreshToken);
            ReportState(EOAuthTokenState.NoToken);

            return Task.FromResult(true);
        }

        private void UpdateTokenState()
        {
            // The expired check below runs whatever this check finds.
            var isLinked = !string.IsNullOrEmpty(RefreshToken);

            if (!isLinked)
            {
                ReportState(EOAuthTokenState.NoToken);
            }

            if (TokenExpired)
            {
                DoRefreshToken();
            }
            else
            {
                ReportState(EOAuthTokenState.TokenPresent);
            }
        }

        private void UpdateTokenDetails(CyreTro.MediaEndpoint.Support.OAuthToken token, string username)
        {
            var refreshTokenUpdated = false;

            lock (lockObject)
            {
                // The access token is always replaced. An empty incoming refresh token keeps the
                // stored one, and only a different non-empty one counts as an update.
                AccessToken = token.AccessToken;

                if (!string.IsNullOrEmpty(token.RefreshToken) &&
                     RefreshToken != token.RefreshToken)
                {
                    RefreshToken = token.RefreshToken;
                    refreshTokenUpdated = true;
                }

                Username = username;

                TokenExpired = false;
                FetchInProgress = false;

                // Tell timer to fire at the appropriate time
                expiryTimer.FireIn((uint)token.Expiry * 1000);
            }

            // Subscribers are notified outside the lock, and only when the refresh token actually
            // changed.
            if (refreshTokenUpdated)
            {
                refreshTokenSubject.OnNext(RefreshToken);
            }

            log.With(nameof(OAuthToken), nameof(UpdateTokenDetails)).Write(string.Format("{0} => OAuth token updated. Expires in: {1}s. Did refresh tokens change? {2}",
                ServiceId,
                token.Expiry,
                refreshTokenUpdated ? "Yes" : "No"));

            ReportState(EOAuthTokenState.TokenPresent);
        }

        /// <summary>
        /// State reports from any thread go through thread.ScheduleWhenNotDisposed with
        /// disposeHandler, which Dispose disposes first.
        /// </summary>
        private void ReportState(EOAuthTokenState state) => thread.ScheduleWhenNotDisposed(disposeHandler, () => watchableTokenState.Update(state));

        private Task DoRefreshToken()
        {
            lock (lockObject)
            {
                // A second caller receives the refresh task that is already running, and no new
                // request is sent. The task is set under the same lock as the flag.
                if (FetchInProgress)
                    return currentFetchTask; 

                FetchInProgress = true;

                var getAccess = loginHandler.FetchAccessToken(
                    RefreshToken,
                    cancellationTokenSource.Token);

                return GetNewToken(getAccess);
            }
        }

        private Task GetNewToken(Task<CyreTro.MediaEndpoint.Support.OAuthToken> fetchTask)
        {
            // State stays TokenRefreshInProgress until the continuation reports TokenPresent or
            // TokenExpired.
            ReportState(EOAuthTokenState.TokenRefreshInProgress);

            // The async continuation yields a nested task, and Unwrap makes currentFetchTask
            // complete only after the username lookup and update finish. Passing the cancellation
            // token lets Dispose cancel the continuation before it runs.
            currentFetchTask = fetchTask.ContinueWith(async t =>
            {
                lock (lockObject)
                {
                    // The flag is cleared before the outcome is known, so a refresh requested
                    // during the username lookup starts a new fetch.
                    FetchInProgress = false;
                }

                if (t.IsFaulted)
                {
                    log.With(nameof(OAuthToken), nameof(GetNewToken))
                        .Write(ServiceId + " => " + "Failed to fetch an access token.", t.Exception.GetBaseException());

                    // A failed fetch leaves the stored tokens untouched and only reports
                    // TokenExpired.
                    ReportState(EOAuthTokenState.TokenExpired);

                    return;
                }

                var incomingToken = t.Result;

                try
                {
                    // Attempting to fetch username from service. This can throw an error
                    // if an incorrect scope is requested.
                    // Protecting against Situations such as Qobuz.
                    var username = await loginHandler.GetUsernameForToken(
                        incomingToken.AccessToken,
                        cancellationTokenSource.Token);

                    UpdateTokenDetails(incomingToken, username);
                }
                catch (Exception e)
                {
                    log.With(nameof(OAuthToken), nameof(GetNewToken))
                        .Write(ServiceId + " => " + "AccessToken correctly fetched, but unable to obtain username. Perhaps incorrect scopes have been requested?", e);

                    ReportState(EOAuthTokenState.TokenExpired);
                }
            },
            cancellationTokenSource.Token).Unwrap();

            return currentFetchTask;
        }

        private void OnTimerExpired()
        {
            log.With(nameof(OAuthToken), nameof(OnTimerExpired)).Write(ServiceId + " => " + "Token has expired. Fetching a new one.");

            // The returned task is ignored on the timer path; an outcome shows up only in the log
            // and the reported state.
            DoRefreshToken();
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
                disposeHandler.Dispose();
                // Cancelling keeps a pending fetch continuation from running and signals the token
                // already given to handler calls in flight.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                
                expiryTimer.Cancel();
                expiryTimer.Dispose();

                watchableTokenState.Dispose();
            }
        }
    }
}
