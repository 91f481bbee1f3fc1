namespace CyreTro.Os.JalleNex.Socket
{
    /// <summary>
    /// Reads a socket message from the text that arrived.
    /// </summary>
    public interface ISocketMessageFactory
    {
        ISocketMessage Create(string message);
    }
}
