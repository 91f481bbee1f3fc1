/*
 * Wraps the framework's ClientWebSocket behind the app's IClientWebSocket, and Create returns a
 * new, unconnected socket each time. The wrapper forwards connect, send, receive and close. It
 * converts between the framework's close-status and message-type enums and the app's own by plain
 * casts, so the two enum sets must share underlying values.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// Makes client websockets over .NET's ClientWebSocket.
    /// </summary>
    public class ClientWebSocketFactory : IClientWebSocketFactory
    {
        public IClientWebSocket Create()
        {
            return new Socket();
        }

        private sealed class Socket : IClientWebSocket
        {
            /// <summary>
            /// Each wrapper owns exactly one framework socket and disposes it when the wrapper
            /// itself is disposed.
            /// </summary>
            private readonly ClientWebSocket iSocket = new ClientWebSocket();

            public Task ConnectAsync(Uri aUri, CancellationToken aCancellationToken)
            {
                return iSocket.ConnectAsync(aUri, aCancellationToken);
            }

            public Task CloseAsync(EWebSocketCloseStatus aCloseStatus, string aDescription, CancellationToken aCancellationToken)
            {
                return iSocket.CloseAsync((WebSocketCloseStatus)aCloseStatus, aDescription, aCancellationToken);
            }

            public Task SendAsync(ArraySegment<byte> aBuffer, EWebSocketMessageType aMessageType, bool aEndOfMessage, CancellationToken aCancellationToken)
            {
                return iSocket.SendAsync(aBuffer, (WebSocketMessageType)aMessageType, aEndOfMessage, aCancellationToken);
            }

            public async Task<ClientWebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> aBuffer, CancellationToken aCancellationToken)
            {
                // The framework result is copied into the app's result type. CloseStatus is null
                // on messages other than a close frame, and in that case
                // WebSocketCloseStatus.Empty is cast instead.
                WebSocketReceiveResult result = await iSocket.ReceiveAsync(aBuffer, aCancellationToken);
                return new ClientWebSocketReceiveResult(result.Count, result.EndOfMessage, (EWebSocketMessageType)result.MessageType,
                    (EWebSocketCloseStatus)(result.CloseStatus ?? WebSocketCloseStatus.Empty));
            }

            public void Dispose()
            {
                iSocket.Dispose();
            }
        }
    }
}
