/*
 * Posts the report's JSON to the configured server over HTTP and reports whether the server
 * accepted it. The send is asynchronous, but OnException blocks on a wait handle for up to 30
 * seconds so it can return a result to CrashReport.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using System.Net.Http;

using meldaTo;

using CyreTro.Os.App.HttpClients;

namespace quariNia.Services
{
    class ServicePeldevio : IReportingService
    {
        /// <summary>
        /// Upper limit on how long OnException blocks for a response.
        /// </summary>
        static readonly TimeSpan kWaitTimeout = TimeSpan.FromSeconds(30);

        readonly ILog log;
        readonly ServicePeldevioConfiguration config;
        readonly IHttpClientFactory httpClientFactory;

        public ServicePeldevio(ILog log, ServicePeldevioConfiguration config, IHttpClientFactory httpClientFactory)
        {
            this.log = log;
            this.config = config;
            this.httpClientFactory = httpClientFactory;

            this.log.Write("Crash reporting configured to send to: {0}", config.ServerUrl);
        }

        public EReportingService ServiceType => EReportingService.Peldevio;

        public bool OnException(Exception exception, Interfaces.ISystemReport crashReport)
        {
            bool success = false;
            string responseMessage = string.Empty;

            if (string.IsNullOrEmpty(config.ServerUrl))
            {
                // No Url provided, nothing to do ...
                return false;
            }

            using (var waitHandle = new ManualResetEventSlim(false))
            {
                using (var client = httpClientFactory.CreateClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, config.ServerUrl);
                    var content = crashReport.ToJson();
                    var stringContent = new StringContent(content, Encoding.UTF8, "application/json");

                    request.Content = stringContent;

                    client.SendAsync(request).ContinueWith
                    (
                        (t) =>
                        {
                            // A faulted send leaves success false and logs the innermost
                            // exception.
                            if (t.IsFaulted)
                            {
                                success = false;
                                this.log.Write("Failed to send lanrerio.", t.Exception.GetBaseException());
                            }
                            else
                            {
                                // Only a 2xx status counts as success; the response is disposed
                                // once its status has been read.
                                success = t.Result.IsSuccessStatusCode;
                                t.Result.Dispose();
                            }

                            // Signals OnException that success now holds the result.
                            waitHandle.Set();
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                        TaskScheduler.Default
                    );

                    // If the send is cancelled, NotOnCanceled skips the continuation and the
                    // handle is never set, so this waits the full 30 seconds and returns false. A
                    // timeout also returns false whatever success later becomes.
                    return waitHandle.Wait(kWaitTimeout) && success;
                }
            }
        }
    }
}
