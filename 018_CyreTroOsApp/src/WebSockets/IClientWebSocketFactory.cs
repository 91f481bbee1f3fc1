namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// Makes a new, unconnected client websocket for each connection.
    /// </summary>
    public interface IClientWebSocketFactory
    {
        IClientWebSocket Create();
    }
}
