/*
 * Hands out HttpClients that all draw on one registry of configurators. Registration and creation
 * take the same lock, so a client is built from the configurators registered when it was
 * requested, and those configurators run inside the lock. The filtered overload keeps registration
 * order and only narrows the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Builds each client over a new handler from the handler factory, then applies the
    /// configurators registered so far, in the order they were registered.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly object iLock = new object();
        private readonly IMessageHandlerFactory iMessageHandlerFactory;
        private readonly List<IHttpClientConfigurator> iConfigurators = new List<IHttpClientConfigurator>();

        public HttpClientFactory(IMessageHandlerFactory aMessageHandlerFactory)
        {
            iMessageHandlerFactory = aMessageHandlerFactory;
        }

        public void RegisterConfigurator(IHttpClientConfigurator aConfigurator)
        {
            lock (iLock)
            {
                iConfigurators.Add(aConfigurator);
            }
        }

        public HttpClient CreateClient()
        {
            lock (iLock)
            {
                return Create(iConfigurators.ToList());
            }
        }

        public HttpClient CreateClient(IEnumerable<Configurators> aConfigurators)
        {
            var wanted = aConfigurators.ToList();
            lock (iLock)
            {
                // A configurator is used when its Configurator value is among those asked for. An
                // empty request gives a client with no configurators, and a configurator
                // registered twice runs twice.
                return Create(iConfigurators.Where(c => wanted.Contains(c.Configurator)).ToList());
            }
        }

        private HttpClient Create(IList<IHttpClientConfigurator> aConfigurators)
        {
            HttpMessageHandler handler = iMessageHandlerFactory.Create();
            // Passing true makes the client dispose the handler along with itself; each client
            // gets its own handler from the factory.
            var client = new HttpClient(handler, true);
            foreach (var configurator in aConfigurators)
            {
                // Configurators receive the handler as well as the client, so they can adjust
                // handler settings before any request is sent.
                configurator.Configure(client, handler);
            }
            return client;
        }
    }
}
