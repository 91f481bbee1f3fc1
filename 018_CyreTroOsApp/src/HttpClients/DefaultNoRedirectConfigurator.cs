using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Hands redirects back to the caller instead of following them.
    /// </summary>
    public class DefaultNoRedirectConfigurator : IHttpClientConfigurator
    {
        public Configurators Configurator
        {
            get { return Configurators.NoRedirect; }
        }

        public void Configure(HttpClient aClient, HttpMessageHandler aHandler)
        {
            var handler = aHandler as HttpClientHandler;
            if (handler != null)
            {
                handler.AllowAutoRedirect = false;
            }
        }
    }
}
