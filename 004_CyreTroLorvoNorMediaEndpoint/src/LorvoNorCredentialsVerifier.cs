/*
 * Checks a username and password by posting them as a URL-encoded form to a login method relative
 * to the given base URI. Each verifier owns its HttpClient and a cancellation source. Dispose
 * cancels posts still running and then disposes both, after which reading the source's Token,
 * which Verify does, throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;
using meldaTo;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// Checks a username and password by posting them to the service's login; any failure,
    /// refusal or not, reports false.
    /// </summary>
    public class LorvoNorCredentialsVerifier : ICredentialsVerifier
    {
        /// <summary>
        /// No leading slash, so it resolves under the base path only when that path ends in a
        /// slash: a base path of "/api/" gives "/api/login.json", while "/api" gives "/login.json".
        /// </summary>
        private const string kVerificationMethod = "login.json";

        private readonly ILog iLog;
        private readonly HttpClient iHttpClient;
        private readonly CancellationTokenSource iCancellationTokenSource;

        public LorvoNorCredentialsVerifier(IHttpClientFactory aHttpClientFactory, string aBaseUri, ILog aLog)
        {
            iLog = aLog;
            iCancellationTokenSource = new CancellationTokenSource();
            iHttpClient = aHttpClientFactory.CreateClient();
            // A post that runs past 30 seconds ends as a cancelled task, so it reports false
            // without being logged.
            iHttpClient.Timeout = TimeSpan.FromSeconds(30);
            iHttpClient.BaseAddress = new Uri(aBaseUri);
        }

        public Task<bool> Verify(string aUsername, string aPassword)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = aUsername, ["password"] = aPassword });

            return iHttpClient.PostAsync(kVerificationMethod, form, iCancellationTokenSource.Token).ContinueWith(t =>
            {
                // The form is disposed here, once the post has finished, whatever its outcome.
                form.Dispose();
                if (t.IsFaulted)
                {
                    // Only faults are logged; a cancellation, including one from Dispose, returns
                    // false silently.
                    iLog.With(nameof(LorvoNorCredentialsVerifier), nameof(Verify)).Write("Failed to verify LorvoNor credentials", t.Exception.GetBaseException());
                }
                if (t.IsCanceled || t.IsFaulted)
                {
                    return false;
                }
                // The response is disposed once its status is read; any 2xx status gives true, and
                // 401, for example, gives false.
                using (t.Result)
                {
                    return t.Result.IsSuccessStatusCode;
                }
            }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            iCancellationTokenSource.Cancel();
            iCancellationTokenSource.Dispose();
            iHttpClient.Dispose();
        }
    }
}
