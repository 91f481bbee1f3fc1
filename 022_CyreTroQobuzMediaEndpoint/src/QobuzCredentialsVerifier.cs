/*
 * Checks a username and password against the Qobuz login endpoint with a GET request carrying the
 * app id, the escaped username and the hashed password in its query string. A success status code
 * means true. A failed request, a timeout or a cancellation gives false instead of a faulted task.
 * One HttpClient and one cancellation source serve every call, and Dispose cancels outstanding
 * checks before releasing both.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzCredentialsVerifier
        : ICredentialsVerifier, IDisposable
    {
        private const string kVerificationMethod = "user/login";
        private const string kBaseUri = "https://www.qobuz.com/api.json/0.2/";

        private readonly ILog log;
        private readonly string appId;
        private readonly HttpClient httpClient;

        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// baseUri points the check at another host, such as a stand-in on this machine.
        /// </summary>
        public QobuzCredentialsVerifier(IHttpClientFactory httpClientFactory, string appId, ILog log, string baseUri = kBaseUri)
        {
            this.log = log;
            this.appId = appId;

            cancellationTokenSource = new CancellationTokenSource();

            httpClient = httpClientFactory.CreateClient();
            // A request that runs past 30 seconds ends as a cancelled or faulted task, which
            // Verify reports as false.
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            // The relative path built in Verify is resolved against this base. The default ends in
            // a slash, so "user/login" is appended after "0.2/" rather than replacing it.
            httpClient.BaseAddress = new Uri(baseUri);
        }

        public Task<bool> Verify(string username, string password)
        {
            // Escaping keeps characters such as '&' or '=' in a username from breaking up the
            // query string.
            var encodedUsername = Uri.EscapeDataString(username);
            var hashedPassword = Hash.Create(password).ToString();

            var path = kVerificationMethod
                + "?app_id=" + appId
                + "&username=" + encodedUsername
                + "&password=" + hashedPassword;

            // ResponseHeadersRead completes as soon as the headers arrive. Only the status code is
            // used, so the body is never read.
            return httpClient.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    log.With(nameof(QobuzCredentialsVerifier), nameof(Verify)).Write("Failed to verify Qobuz credentials", t.Exception.GetBaseException());
                }

                // A fault was logged just above. Both a fault and a cancellation are turned into
                // false here, so callers never see an exception from Verify.
                if (t.IsCanceled || t.IsFaulted)
                {
                    return false;
                }

                // Disposing the response releases its connection even though the body was left
                // unread.
                using (t.Result)
                {
                    return t.Result.IsSuccessStatusCode;
                }
            }, cancellationTokenSource.Token);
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
                // The token is cancelled before the client is disposed, so pending checks stop as
                // cancelled instead of hitting a disposed client.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                httpClient.CancelPendingRequests();
                httpClient.Dispose();
            }
        }
    }
}
