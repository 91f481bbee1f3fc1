/*
 * Holds the cloud sign-in state. Login and TryRenewToken run a token request on the thread pool
 * through Use and check the returned access token with the BearerTokenValidator. On success, Use
 * schedules the new refresh token and a status carrying the access token onto the watchable
 * thread. Every failure resets through Logout, which also runs on that thread, so the refresh
 * token and status are only written there. The shared cancellation source lets Dispose cancel
 * requests still in flight.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// The cloud sign-in: Login trades the access code of a sign-in page for tokens, TryRenewToken
    /// renews them with the refresh token, Logout forgets them. Status changes on the watchable thread.
    /// </summary>
    public class JalleNexAuthentication : IJalleNexAuthentication, IDisposable
    {
        readonly IWatchableThread iThread;
        readonly ITokenEndpoint iTokenEndpoint;
        readonly BearerTokenValidator iValidator;
        readonly ILog iLog;
        readonly Watchable<IAuthenticationStatus> iStatus;
        readonly CancellationTokenSource iCancel = new CancellationTokenSource();
        /// <summary>
        /// Null until a login or renewal succeeds, and null again after Logout.
        /// </summary>
        string iRefreshToken;

        public JalleNexAuthentication(IWatchableThread aThread, ITokenEndpoint aTokenEndpoint, UserInfoEndpoint aUserInfo, BearerTokenValidator aValidator, ILog aLog)
        {
            iThread = aThread;
            iTokenEndpoint = aTokenEndpoint;
            iValidator = aValidator;
            iLog = aLog;
            iStatus = new Watchable<IAuthenticationStatus>(aThread, "JalleNexStatus", new AuthenticationStatus());
        }

        public IWatchable<IAuthenticationStatus> Status
        {
            get
            {
                return iStatus;
            }
        }

        public void Login(string aAuthCode)
        {
            Use(() => iTokenEndpoint.GetRefreshToken(aAuthCode, iCancel.Token));
        }

        public void TryRenewToken()
        {
            // Copied into a local so the request uses the value read here, even if a Logout clears
            // the field before the task runs.
            string refreshToken = iRefreshToken;
            // With nothing to renew, the status is reset just as after a failed renewal.
            if (refreshToken == null)
            {
                Logout();
                return;
            }
            Use(() => iTokenEndpoint.RenewRefreshToken(refreshToken, iCancel.Token));
        }

        public void Logout()
        {
            iThread.Schedule(() =>
            {
                iRefreshToken = null;
                iStatus.Update(new AuthenticationStatus());
            });
        }

        void Use(Func<Task<RefreshTokenResponse>> aRequest)
        {
            // Task.Run with a task-returning function follows the inner request, so t carries the
            // request's own outcome. The continuation runs on the default scheduler, not on the
            // watchable thread.
            Task.Run(aRequest).ContinueWith(t =>
            {
                // A faulted or cancelled request short-circuits before t.Result is read, since
                // reading it would throw. A token the validator rejects takes the same path.
                if (t.Status != TaskStatus.RanToCompletion || !iValidator.IsValid(t.Result.AccessToken))
                {
                    // The message is null when the request completed but its token was rejected.
                    iLog.Write("JalleNexAuthentication: no valid token: {0}", t.Exception?.InnerException?.Message);
                    Logout();
                    return;
                }
                // Both fields change in one scheduled action on the watchable thread, so observers
                // of Status see them updated together.
                iThread.Schedule(() =>
                {
                    iRefreshToken = t.Result.RefreshToken;
                    iStatus.Update(new AuthenticationStatus(t.Result.AccessToken));
                });
            }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            // Cancels pending requests before the watchable is disposed.
            iCancel.Cancel();
            iStatus.Dispose();
        }
    }
}
