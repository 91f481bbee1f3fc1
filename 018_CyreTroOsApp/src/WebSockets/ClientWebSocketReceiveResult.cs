namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// One frame received by an IClientWebSocket: how many bytes went into the buffer, whether it
    /// ends its message, and its type and close status.
    /// </summary>
    public sealed class ClientWebSocketReceiveResult
    {
        public ClientWebSocketReceiveResult(int aCount, bool aEndOfMessage, EWebSocketMessageType aMessageType, EWebSocketCloseStatus aCloseStatus)
        {
            Count = aCount;
            EndOfMessage = aEndOfMessage;
            MessageType = aMessageType;
            CloseStatus = aCloseStatus;
        }

        public int Count { get; }
        public bool EndOfMessage { get; }
        public EWebSocketMessageType MessageType { get; }
        public EWebSocketCloseStatus CloseStatus { get; }
    }
}
