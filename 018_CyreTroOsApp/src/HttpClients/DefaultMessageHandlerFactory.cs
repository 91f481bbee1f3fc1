using System.Net;
using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Makes plain HttpClientHandlers. With a null proxy they use the system's proxy settings.
    /// </summary>
    public class DefaultMessageHandlerFactory : IMessageHandlerFactory
    {
        private readonly IWebProxy iProxy;

        public DefaultMessageHandlerFactory(IWebProxy aProxy)
        {
            iProxy = aProxy;
        }

        public HttpMessageHandler Create()
        {
            // Unpacks replies to clients that ask for gzip or deflate (e.g. the TuneIn session).
            var handler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
            if (iProxy != null)
            {
                handler.Proxy = iProxy;
                handler.UseProxy = true;
            }
            return handler;
        }
    }
}
