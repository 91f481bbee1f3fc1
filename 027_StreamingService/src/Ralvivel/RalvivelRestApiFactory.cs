using System.Net.Http;

using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;

using Ralvivel;

namespace StreamingService.Ralvivel
{
    
    /// <summary>
    /// Builds Ralvivel REST clients for the production and staging hosts, each with its own secret.
    /// </summary>
    public static class RalvivelRestApiFactory
    {
        /// <summary>
        /// The production host; a setting can point it at another host, such as a stand-in on this
        /// machine.
        /// </summary>
        public static string ProductionBaseUri = "https://YOUR_PARTNER_ID.ralvivel.io";

        public static RalvivelRestApi CreateProductionApi(ILog log, 
                                                          IHttpClientFactory httpClientFactory,
                                                          RalvivelDeviceDescription deviceDescription)
        {
            return Create(log, httpClientFactory, deviceDescription, ProductionBaseUri, "YOUR_PRODUCTION_SECRET");
        }

        public static RalvivelRestApi CreateStagingApi(ILog log,
                                                       IHttpClientFactory httpClientFactory,
                                                       RalvivelDeviceDescription deviceDescription)
        {
            return Create(log, httpClientFactory, deviceDescription, "https://meta.ralvivel.io", "YOUR_STAGING_SECRET");
        }

        /// <summary>
        /// A new HttpClient is taken from the factory on every call.
        /// </summary>
        private static RalvivelRestApi Create(ILog log,
                                             IHttpClientFactory httpClientFactory,
                                             RalvivelDeviceDescription deviceDescription,
                                             string baseUrl,
                                             string secretToUse)
        {
            var httpClient = httpClientFactory.CreateClient();
            var restApi = new RestApi(baseUrl, log, "RALVIVEL", httpClient);
            return new RalvivelRestApi(restApi, secretToUse, deviceDescription, log);
        }
    }
}
