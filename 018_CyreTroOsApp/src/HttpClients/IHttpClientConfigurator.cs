using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// The platform's way to give a new client one setting. It runs before the client sends
    /// anything, so it may still change the handler.
    /// </summary>
    public interface IHttpClientConfigurator
    {
        Configurators Configurator { get; }
        void Configure(HttpClient aClient, HttpMessageHandler aHandler);
    }
}
