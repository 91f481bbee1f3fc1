using Newtonsoft.Json.Linq;

namespace CyreTro.Os.JalleNex.Socket
{
    /// <summary>
    /// One message from the cloud's socket: its type and the fields that describe it.
    /// </summary>
    public interface ISocketMessage
    {
        string Type { get; }
        JObject Meta { get; }
    }
}
