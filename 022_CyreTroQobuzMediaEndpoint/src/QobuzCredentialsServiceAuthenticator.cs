/*
 * Signs in to the streaming service through a shared credentials-subscription authenticator and
 * turns the login result it returns into authenticated QobuzCredentials. The constructor must run
 * on the watchable thread. Login then continues on the default task scheduler, and Logout is
 * handed straight to the same helper.
 */
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzCredentialsServiceAuthenticator
        : IStreamingServiceAuthenticator<QobuzCredentials>
    {
        private readonly IWatchableThread watchableThread;
        private readonly IRestApi restApi;
        private readonly ICredentialsServiceSubscription credentialsSubscription;
        private readonly CredentialsSubscriptionAuthenticator subscriptionAuthenticator;

        public QobuzCredentialsServiceAuthenticator(
            IWatchableThread watchableThread,
            IRestApi restApi,
            ICredentialsServiceSubscription credentialsSubscription)
        {
            this.watchableThread = watchableThread;
            // The thread check runs before the helper authenticator is built, so a call from the
            // wrong thread is caught before any subscription state is created.
            watchableThread.Assert();

            this.restApi = restApi;
            this.credentialsSubscription = credentialsSubscription;
            subscriptionAuthenticator =
                new CredentialsSubscriptionAuthenticator(watchableThread, credentialsSubscription);
        }

        public Task<QobuzCredentials> Login(CancellationToken cancellationToken)
        {
            // NotOnCanceled plus the token means a cancelled login, or a cancellation before this
            // step runs, leaves the returned task cancelled rather than producing credentials.
            return subscriptionAuthenticator.Login(cancellationToken).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Rethrowing the antecedent's AggregateException faults the returned task,
                    // with the original errors nested one level deeper.
                    throw t.Exception;
                }

                Do.Assert(t.Result.LoginResult != null);
                Do.Assert(t.Result.Data != null);

                // Only LoginResult becomes the user token. Data is asserted to be present but is
                // not copied.
                var credentials = new QobuzCredentials
                {
                    IsAuthenticated = true,
                    UserAuthToken = t.Result.LoginResult
                };

                return credentials;
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task Logout(IStreamingServiceCredentials credentials, CancellationToken cancellationToken)
        {
            return subscriptionAuthenticator.Logout(credentials, cancellationToken);
        }
    }
}
