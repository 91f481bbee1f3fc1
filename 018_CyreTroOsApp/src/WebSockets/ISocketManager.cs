namespace CyreTro.Os.App.WebSockets
{
    /// <summary>
    /// Keeps a websocket to the cloud open while signed in, and hands on what arrives on it.
    /// </summary>
    public interface ISocketManager
    {
    }
}
