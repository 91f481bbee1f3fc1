using System.Collections.Generic;
using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Makes HTTP clients set up the platform's way. Each client owns its handler and is the
    /// caller's to dispose.
    /// </summary>
    public interface IHttpClientFactory
    {
        /// <summary>
        /// A client with every registered configurator applied.
        /// </summary>
        HttpClient CreateClient();

        /// <summary>
        /// A client with only the registered configurators named here applied.
        /// </summary>
        HttpClient CreateClient(IEnumerable<Configurators> aConfigurators);
    }
}
