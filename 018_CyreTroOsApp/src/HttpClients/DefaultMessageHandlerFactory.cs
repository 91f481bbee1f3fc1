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
            var handler = new HttpClientHandler();
            if (iProxy != null)
            {
                handler.Proxy = iProxy;
                handler.UseProxy = true;
            }
            return handler;
        }
    }
}
