/*
 * Holds one web socket message: its message type and raw payload bytes.
 */
namespace CyreTro.Os.App.WebSockets
{
    public sealed class WebSocketMessage
    {
        public EWebSocketMessageType MessageType { get; set; }
        public byte[] Message { get; set; }
    }
}
