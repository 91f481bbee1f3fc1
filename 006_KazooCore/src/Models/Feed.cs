/*
 * Defines a set of service endpoints and options with built-in defaults (FeedOverrides) and a
 * model that publishes the set in force through a Watchable. When settings.FeedOverride holds a
 * URI, that document is downloaded and deserialized as JSON. Setting changes reach Refresh through
 * a ModeratorWaitUntilQuiet, not by direct calls. Each Refresh cancels the previous download's
 * CancellationTokenSource, and a result is applied on the watchable thread only if its token was
 * not cancelled and the model is not disposed. An empty setting or a failed download restores the
 * defaults, while a URI that cannot be parsed leaves the current value in place.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using teldaBex;
using meldaTo;
using CyreTro.Os.App;

namespace Kazoo.Core.Models
{
    public class FeedOverrides : IFeedOverrides
    {
        /// <summary>
        /// Newtonsoft creates the object through this constructor before filling it, so a
        /// downloaded document that lists only some keys replaces just those and the rest keep
        /// these defaults.
        /// </summary>
        public FeedOverrides()
        {
            Version = 1;
            AutoUpdateEndpoint = "https://cloud.vendor.example/applications/kazoo/updates.json";
            TicketingEndpoint = "https://www.vendor.example/api/ticket-requests";
            NewsfeedEndpoint = "https://cloud.vendor.example/applications/kazoo/notifications/feed.json";
            DeviceSubmissionEndpoint = "https://www.vendor.example/api/device-logs";
            CloudAuthenticationEndpoint = "https://www.vendor.example/auth/connect/authorize";
            CloudAuthenticationRedirectUrl = "https://www.vendor.example/";
            CloudAssociationsEndpoint = "https://api.vendor.example/devices/";
            CloudApiEndpointBase = "https://api.vendor.example/";
            CloudUserInfoEndpoint = "https://www.vendor.example/auth/connect/userinfo";
            CloudClientId = "YOUR_CLIENT_ID";
            PeldevioLabsHomePage = "https://www.vendor.example/account";
            RegistrationServiceEndpoint = "https://www.vendor.example/api/product-registrations/";
            RegistrationServiceRegisterEndpoint = "https://www.vendor.example/api/product-registrations/register";
            TicketingAllowAnySubmissions = false;
        }

        public int Version { get; set; }
        public string AutoUpdateEndpoint { get; set; }
        public string TicketingEndpoint { get; set; }
        public bool TicketingAllowAnySubmissions { get; set; }
        public string NewsfeedEndpoint { get; set; }
        public string DeviceSubmissionEndpoint { get; set; }
        public string RegistrationServiceEndpoint { get; set; }
        public string RegistrationServiceRegisterEndpoint { get; set; }
        public string CloudAuthenticationEndpoint { get; set; }
        public string CloudAuthenticationRedirectUrl { get; set; }
        public string CloudAssociationsEndpoint { get; set; }
        public string CloudUserInfoEndpoint { get; set; }
        public string CloudApiEndpointBase { get; set; }
        public string CloudClientId { get; set; }
        public string PeldevioLabsHomePage { get; set; }
    }

    public class ModelFeedOverrides : IDisposable
    {
        readonly private IWatchableThread watchableThread;
        readonly private ILog log;
        readonly private Watchable<IFeedOverrides> feedOverrides;
        /// <summary>
        /// Belongs to the download in flight; each Refresh cancels it and replaces it, and it stays
        /// null when nothing is being downloaded.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        readonly private ModeratorWaitUntilQuiet moderator;
        /// <summary>
        /// Last value seen from the setting; the subscription compares against it to ignore
        /// notifications that carry the same string.
        /// </summary>
        private string uriString;
        /// <summary>
        /// Checked by callbacks scheduled on the watchable thread, which may run after Dispose.
        /// </summary>
        private bool disposed;
        readonly private IDisposable settingsSubscription;

        public ModelFeedOverrides(IWatchableThread watchableThread, ILog log, IAppSettings settings)
        {
            this.watchableThread = watchableThread;
            this.log = log;
            // Subscribers see the defaults until a download succeeds.
            this.feedOverrides = new Watchable<IFeedOverrides>(watchableThread, "FeedOverrides", new FeedOverrides());
            // Setting changes call Signal on this moderator, which is given Refresh and 1000 here,
            // instead of calling Refresh directly.
            this.moderator = new ModeratorWaitUntilQuiet(1000, Refresh);
            this.uriString = settings.FeedOverride;
            // An empty setting at construction needs no Refresh, because the defaults are already
            // published.
            if (!string.IsNullOrEmpty(this.uriString))
            {
                this.Refresh();
            }

            settingsSubscription = settings.Subscribe(() => settings.FeedOverride, (uriString) =>
            {
                if (uriString != this.uriString)
                {
                    this.uriString = uriString;
                    this.moderator.Signal();
                }
            });
        }

        void Refresh()
        {
            // Stops a download from an older URI before it can finish and overwrite the newer
            // result.
            cancelTokenSource?.Cancel();
            cancelTokenSource?.Dispose();
            cancelTokenSource = null;

            if (!string.IsNullOrEmpty(uriString))
            {
                if (Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri))
                {
                    cancelTokenSource = new CancellationTokenSource();
                    var token = cancelTokenSource.Token;

                    // Passing the token means the continuation does not run at all if a later
                    // Refresh cancels first. t.IsCanceled covers a request that
                    // CancelPendingRequests aborted.
                    Download(uri, token).ContinueWith(t =>
                    {
                        if (t.IsCanceled)
                            return;
                        // A failed download or bad JSON falls back to the defaults rather than
                        // keeping the previous overrides.
                        if (t.IsFaulted)
                        {
                            log.Write($"ModelCloudServiceEndpoints: Error downloading uri string: {uriString}, {t.Exception?.ToString()}");
                            watchableThread.Schedule(() =>
                            {
                                // Checked again on the watchable thread, since a newer Refresh or
                                // Dispose may happen between the task finishing and this callback
                                // running.
                                if (!token.IsCancellationRequested && !disposed)
                                {
                                    feedOverrides.Update(new FeedOverrides());
                                }
                            });
                        }
                        else
                        {
                            watchableThread.Schedule(() =>
                            {
                                if (!token.IsCancellationRequested && !disposed)
                                {
                                    feedOverrides.Update(t.Result);
                                }
                            });
                        }
                    }, token);
                }
                else
                {
                    // No download and no update, so the last published overrides stay in force.
                    log.Write($"ModelCloudServiceEndpoints: Error parsing uri string: {uriString}");
                }
            }
            else
            {
                // Clearing the setting reverts subscribers to the defaults.
                watchableThread.Schedule(() =>
                {
                    if (!disposed)
                    {
                        feedOverrides.Update(new FeedOverrides());
                    }
                });
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply the overrides without HTTP.
        /// </summary>
        protected virtual async Task<IFeedOverrides> Download(Uri uri, CancellationToken cancelToken)
        {
            using (var client = new HttpClient())
            {
                // Cancelling the token aborts GetStringAsync. The registration is disposed in
                // finally so its callback cannot outlive the client.
                var registration = cancelToken.Register(() => { client.CancelPendingRequests(); });
                // Asks caches along the way not to serve a stale copy of the document.
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };

                try
                {
                    var resultString = await client.GetStringAsync(uri);
                    FeedOverrides result = Newtonsoft.Json.JsonConvert.DeserializeObject<FeedOverrides>(resultString);
                    return result;
                }
                finally
                {
                    registration.Dispose();
                }
            }
        }

        public IWatchable<IFeedOverrides> FeedOverrides => feedOverrides;

        #region IDisposable members

        public void Dispose()
        {
            // Set first so that callbacks already queued on the watchable thread skip updating a
            // disposed watchable.
            disposed = true;
            settingsSubscription.Dispose();
            this.moderator.Dispose();

            this.cancelTokenSource?.Cancel();
            this.cancelTokenSource?.Dispose();

            feedOverrides.Dispose();
        }

        #endregion IDisposable members
    }
}
