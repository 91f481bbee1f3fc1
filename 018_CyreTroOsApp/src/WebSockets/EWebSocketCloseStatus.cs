namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// Why a websocket closed, as the close frame gives it; Empty when a frame carries no status.
    /// The values are the protocol's codes, as in System.Net.WebSockets.WebSocketCloseStatus.
    /// </summary>
    public enum EWebSocketCloseStatus
    {
        NormalClosure = 1000,
        Empty = 1005
    }
}
