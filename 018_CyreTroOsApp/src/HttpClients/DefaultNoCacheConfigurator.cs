using System.Net.Http;
using System.Net.Http.Headers;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Asks every server and cache on the way for a fresh answer: each request carries
    /// Cache-Control: no-cache.
    /// </summary>
    public class DefaultNoCacheConfigurator : IHttpClientConfigurator
    {
        public Configurators Configurator
        {
            get { return Configurators.NoCache; }
        }

        public void Configure(HttpClient aClient, HttpMessageHandler aHandler)
        {
            aClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        }
    }
}
