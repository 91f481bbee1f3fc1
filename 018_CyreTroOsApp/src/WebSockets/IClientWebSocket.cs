/*
 * Lets callers use a client websocket without depending on the framework class. Connect, send,
 * receive and close mirror ClientWebSocket's methods but use the app's own enums and result type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// One client websocket, connected once and then disposed.
    /// </summary>
    public interface IClientWebSocket : IDisposable
    {
        Task ConnectAsync(Uri aUri, CancellationToken aCancellationToken);
        Task CloseAsync(EWebSocketCloseStatus aCloseStatus, string aDescription, CancellationToken aCancellationToken);
        Task SendAsync(ArraySegment<byte> aBuffer, EWebSocketMessageType aMessageType, bool aEndOfMessage, CancellationToken aCancellationToken);
        /// <summary>
        /// Fills aBuffer and reports how many bytes were written, whether the message ended, the
        /// message type and any close status.
        /// </summary>
        Task<ClientWebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> aBuffer, CancellationToken aCancellationToken);
    }
}
