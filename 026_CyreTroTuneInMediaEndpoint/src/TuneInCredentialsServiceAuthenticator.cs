/*
 * Wraps a credentials-subscription authenticator for TuneIn sign-in. Login passes the
 * subscription's login through and deserialises the JSON text in the result's Data into
 * TuneInCredentials. Logout is forwarded unchanged.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public class TuneInCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<TuneInCredentials>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsServiceSubscription iCredentialsSubscription;
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;


        public TuneInCredentialsServiceAuthenticator(IWatchableThread aWatchableThread, ICredentialsServiceSubscription aCredentialsSucscription)
        {
            iWatchableThread = aWatchableThread;
            iWatchableThread.Assert();

            iCredentialsSubscription = aCredentialsSucscription;
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(iWatchableThread, iCredentialsSubscription);
        }

        public Task<TuneInCredentials> Login(CancellationToken aCancellationToken)
        {
            // NotOnCanceled means a cancelled login, or a token cancelled before the continuation
            // starts, leaves the returned task cancelled. A fault is rethrown, so the caller sees
            // a faulted task with the original AggregateException nested inside a new one.
            return iSubscriptionAuthenticator.Login(aCancellationToken).ContinueWith(
                t =>
                {
                    if (t.IsFaulted)
                    {
                        throw t.Exception;
                    }

                    Do.Assert(t.Result.LoginResult != null);
                    Do.Assert(t.Result.Data != null);

                    // Runs on the default thread-pool scheduler, not on the watchable thread, so
                    // callers must marshal the credentials back themselves.
                    return JsonConvert.DeserializeObject<TuneInCredentials>(t.Result.Data);
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken);
        }
    }
}
