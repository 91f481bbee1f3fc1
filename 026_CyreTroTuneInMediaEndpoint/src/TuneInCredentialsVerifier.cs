/*
 * Checks a TuneIn username and password by calling the account endpoint with an HTTP GET. The
 * query carries the partner id and the escaped credentials. The result is true only when the JSON
 * response's Head reports status 200. Any fault, timeout or cancellation yields false or a
 * cancelled task rather than an exception. Dispose cancels the shared token and pending requests,
 * cutting off any verification still in flight.
 */
using System;
using meldaTo;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public class TuneInCredentialsVerifier : ICredentialsVerifier, IDisposable
    {
        private const string kVerificationMethod = "Account.ashx";

        private readonly ILog log;
        private readonly string partnerId;
        private readonly HttpClient httpClient;
        private readonly CancellationTokenSource cancellationTokenSource;

        public TuneInCredentialsVerifier(CyreTro.Os.App.HttpClients.IHttpClientFactory httpClientFactory, string partnerId, ILog log)
        {
            this.log = log;
            this.partnerId = partnerId;

            this.cancellationTokenSource = new CancellationTokenSource();

            this.httpClient = httpClientFactory.CreateClient();
            // A request taking longer than 30 seconds ends the HTTP task as cancelled or faulted,
            // which the continuation below turns into false.
            this.httpClient.Timeout = TimeSpan.FromSeconds(30.0);
            this.httpClient.BaseAddress = new Uri(TuneInSessionOptions.kBaseUri);
        }
    
        public Task<bool> Verify(string username, string password)
        {
            // Escaping keeps reserved characters from breaking the query string. For example "a&b
            // c" becomes "a%26b%20c", so it cannot start a new parameter.
            var encodedUsername = Uri.EscapeDataString(username);
            var encodedPassword = Uri.EscapeDataString(password);

            string request = $"{kVerificationMethod}?c=auth&partnerId={partnerId}&username={encodedUsername}&password={encodedPassword}&render=json";

            // The continuation is tied to the same token. If Dispose cancels it before the
            // continuation runs, the returned task ends cancelled instead of producing false.
            return this.httpClient.GetObjectFrom<VerifyResponse>(request, this.cancellationTokenSource.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    log.With(nameof(TuneInCredentialsVerifier), nameof(Verify)).Write("Failed to verify TuneIn credentials", t.Exception.GetBaseException());
                }

                if ((t.IsCanceled) || (t.IsFaulted))
                {
                    return false;
                }

                // 200 here is the status inside the response body's Head, not the HTTP status code
                // of the transport.
                return t.Result.Head.Status == 200;
            }, this.cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The token is cancelled before it is disposed, and pending requests are cancelled before
        /// the client is disposed, so in-flight work is stopped first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.httpClient.CancelPendingRequests();
                this.httpClient.Dispose();
            }
        }

        private class VerifyResponse
        {
            public Head Head { get; set; }
        }
    }
}
