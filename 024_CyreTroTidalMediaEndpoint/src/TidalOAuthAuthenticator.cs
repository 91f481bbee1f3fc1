/*
 * Signs in to Tidal with an OAuth access token, and signs out again. Login gets a token from the
 * credentials subscription, sends it as a bearer token to the sessions endpoint, and builds
 * TidalCredentials from the JSON body. If that fails with an authentication error, the whole
 * sequence runs once more with a forced token refresh. Logout posts to the logout endpoint with
 * the stored token and then clears the subscription. Steps are chained with ContinueWith on the
 * default scheduler, and each step rethrows the base exception, so callers see the underlying
 * error rather than nested AggregateExceptions.
 */
using System;

using System.IO;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Member names are lowercase, so their ToString and Enum.Parse forms are lowercase too.
    /// </summary>
    public enum ETidalBrowseRoot
    {
        genres,
        moods,
        featured,
        rising,
        favourites
    }


    public class TidalOAuthAuthenticator : IStreamingServiceAuthenticator<TidalCredentials>
    {
        private readonly IRestApi restApi;
        private readonly IOAuthCredentialsSubscription subscription;

        /// <summary>
        /// The subscription must be of type eOAuth and must implement
        /// IOAuthCredentialsSubscription. Both conditions are asserted.
        /// </summary>
        public TidalOAuthAuthenticator(IRestApi restApi, ICredentialsSubscription subscription)
        {
            Do.Assert(subscription.Type == ECredentialsType.eOAuth);

            this.restApi = restApi;
            this.subscription = subscription as IOAuthCredentialsSubscription;
            Do.Assert(this.subscription != null);
        }

        /// <summary>
        /// Retries at most once. If the forced-refresh attempt also fails, its fault is what the
        /// returned task carries. NotOnCanceled plus the token make the result canceled when the
        /// first attempt is canceled or the token fires first.
        /// </summary>
        public Task<TidalCredentials> Login(CancellationToken cancellationToken)
        {
            var loginTask = DoLogin(cancellationToken, false);

            // If login fails with an authentication error, forceously refresh the oauth token, and retry the login request.
            Task<TidalCredentials> task = loginTask.ContinueWith(t =>
            {
                // DoLogin rethrows base exceptions, so the authentication error type survives at
                // the base of the aggregate.
                if (t.IsFaulted &&
                        t.Exception.GetBaseException() is RestAuthenticationError)
                {
                    return DoLogin(cancellationToken, true);
                }

                // Passes success and any non-authentication fault through unchanged. Unwrap then
                // flattens the nested task.
                return t;
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();

            return task;
        }

        /// <summary>
        /// The continuation has no options, so the subscription is cleared whether the logout
        /// request succeeds, faults or is canceled. The returned task does not carry the request's
        /// fault.
        /// </summary>
        public Task Logout(IStreamingServiceCredentials credentials, CancellationToken cancellationToken)
        {
            return LogoutSession(credentials, cancellationToken)
                 .ContinueWith(_ => subscription.Clear());
        }

        #region Login Request

        /// <summary>
        /// forceRefresh asks the subscription for a fresh token instead of a cached one. The async
        /// lambda produces a Task of a Task, which Unwrap flattens into the credentials task.
        /// </summary>
        private Task<TidalCredentials> DoLogin(CancellationToken cancellationToken, bool forceRefresh)
        {
            var accessTokenTask = subscription.GetAccessToken(cancellationToken, forceRefresh);

            Task<TidalCredentials> authTask = accessTokenTask.ContinueWith(async t =>
            {
                if (t.IsFaulted)
                    throw t.Exception.GetBaseException();

                return await GetUserInformation(t.Result, cancellationToken);

            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();

            return authTask;
        }

        /// <summary>
        /// Sends GET "sessions" with the bearer header. The raw response body is disposed once it
        /// has been parsed. TokenType and AccessToken are then set to the OAuth type and the token
        /// used for this request.
        /// </summary>
        private Task<TidalCredentials> GetUserInformation(string accessToken, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                .WithUrl("sessions")
                .AddHeader("Authorization", string.Format("Bearer {0}", accessToken));

            var authTask = restApi.ExecuteRaw(request, cancellationToken, true);

            Task<TidalCredentials> bodyTask = authTask.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    throw t.Exception.GetBaseException();

                using (Stream stream = t.Result.Body)
                {
                    var credentials = TidalCredentials.FromJsonStream(stream);

                    credentials.TokenType = ETidalCredentialType.OAuthToken;
                    credentials.AccessToken = accessToken;

                    return credentials;
                }
            }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            return bodyTask;
        }
        #endregion

        #region Logout Request

        /// <summary>
        /// The credentials must be TidalCredentials. This is asserted, and the stored AccessToken
        /// becomes the bearer header for POST "logout".
        /// </summary>
        private Task LogoutSession(IStreamingServiceCredentials credentials, CancellationToken cancellationToken)
        {
            TidalCredentials tidalCredentials = credentials as TidalCredentials;
            Do.Assert(tidalCredentials != null);

            var request = RestRequest.Post()
                .WithUrl("logout")
                .AddHeader("Authorization", string.Format("Bearer {0}", tidalCredentials.AccessToken));

            return restApi.Execute(request, cancellationToken, true);
        }

        #endregion
    }
}
