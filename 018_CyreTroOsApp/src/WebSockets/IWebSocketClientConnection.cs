using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// A websocket connection that can be connected again after it drops.
    /// </summary>
    public interface IWebSocketClientConnection
    {
        Task Connect(Uri uri, CancellationToken cancellationToken);
    }
}
