namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// What a websocket message carries. The values are those of System.Net.WebSockets.WebSocketMessageType.
    /// </summary>
    public enum EWebSocketMessageType
    {
        Text,
        Binary,
        Close
    }
}
