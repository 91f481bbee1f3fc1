using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// Makes the platform's handler for each new client.
    /// </summary>
    public interface IMessageHandlerFactory
    {
        HttpMessageHandler Create();
    }
}
