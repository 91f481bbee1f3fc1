/*
 * Wraps a CredentialsSubscriptionAuthenticator that the constructor builds, so an instance must be
 * created on the watchable thread. Login waits for the subscription login, reads its Data string
 * as JSON and builds LorvoNor credentials from it. Logout is passed straight to the inner
 * authenticator.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// Signs in through the shared credentials service and turns its result into LorvoNor
    /// credentials.
    /// </summary>
    public class LorvoNorCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<LorvoNorCredentials>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsServiceSubscription iCredentialsSubscription;
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;
        /// <summary>
        /// Becomes the UserId of every credentials object that Login returns. It is not read from
        /// the login result.
        /// </summary>
        private readonly string iUsername;

        public LorvoNorCredentialsServiceAuthenticator(IWatchableThread aWatchableThread, ICredentialsServiceSubscription aCredentialsSubscription, string aUsername)
        {
            iWatchableThread = aWatchableThread;
            // The thread check runs before the inner subscription authenticator is built.
            iWatchableThread.Assert();
            iCredentialsSubscription = aCredentialsSubscription;
            iUsername = aUsername;
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(iWatchableThread, iCredentialsSubscription);
        }

        public Task<LorvoNorCredentials> Login(CancellationToken aCancellationToken)
        {
            // The continuation runs on the default scheduler, not on the watchable thread.
            // NotOnCanceled means a cancelled login leaves the returned task cancelled, and this
            // body does not run.
            return iSubscriptionAuthenticator.Login(aCancellationToken).ContinueWith<LorvoNorCredentials>(
                t =>
                {
                    if (t.IsFaulted)
                    {
                        // Throwing the AggregateException here faults the returned task, so the
                        // caller sees the login error nested one level deeper.
                        throw t.Exception;
                    }

                    Do.Assert(t.Result.LoginResult != null);
                    Do.Assert(t.Result.Data != null);

                    var o = JObject.Parse(t.Result.Data);
                    var isPaidSubscription = false;
                    // If "membership" is missing, the account counts as unpaid. Otherwise the
                    // value is lower-cased before the comparison, so {"membership":"Active"} gives
                    // true, and any value other than "active" gives false.
                    if (o.Property("membership") != null)
                    {
                        isPaidSubscription = o.Property("membership").Value.ToString().ToLowerInvariant() == "active";
                    }
                    // SessionId is the raw LoginResult string, and IsAuthenticated is always true
                    // on this path.
                    LorvoNorCredentials credentials = new LorvoNorCredentials
                    {
                        IsAuthenticated = true,
                        SessionId = t.Result.LoginResult,
                        UserId = iUsername,
                        IsPaidSubscription = isPaidSubscription
                    };
                    return credentials;
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken);
        }
    }
}
