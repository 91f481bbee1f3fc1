/*
 * Downloads and deserializes the newsfeed JSON over HTTP, and builds the default feed addresses
 * from an application name. The HttpClient comes from the factory with the NoCache configurator
 * plus a no-cache Cache-Control header, and is disposed with the endpoint.
 */
namespace cyneLix
{
    using CyreTro.Os.App;
    using CyreTro.Os.App.HttpClients;
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    public class NewsfeedEndpoint : INewsfeedEndpoint
    {
        private readonly string uri;
        private readonly HttpClient httpClient;

        public NewsfeedEndpoint(string uri, IHttpClientFactory httpClientFactory)
        {
            this.uri = uri;
            this.httpClient = httpClientFactory.CreateClient(new[] { Configurators.NoCache });
            this.httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        }

        public Task<NewsFeed> DownloadJson(string locale, uint version, CancellationToken cancellationToken)
        {
            // The locale and version are appended to the base uri as query parameters, and the
            // body is parsed into a NewsFeed with the Newtonsoft deserializer.
            return httpClient.GetObjectFrom<NewsFeed>($"{uri}?locale={locale}&version={version}", cancellationToken, HttpClientExtensions.NewtonsoftDeserializeJson<NewsFeed>, null);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// The name is lowercased with the invariant culture, so "MyApp" and "myapp" give the same
        /// address; a null name throws.
        /// </summary>
        public static string DefaultFeedLocationDebug(string appName)
        {
            return $"https://beta-cloud.vendor.example/applications/{appName.ToLowerInvariant()}/notifications/feed.json";
        }

        public static string DefaultFeedLocationRelease(string appName)
        {
            return $"https://cloud.vendor.example/applications/{appName.ToLowerInvariant()}/notifications/feed.json";
        }
    }
}
