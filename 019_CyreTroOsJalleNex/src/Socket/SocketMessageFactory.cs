/*
 * Deserializes a JSON string into a SocketMessage using Json.NET default settings.
 */
using Newtonsoft.Json;

namespace CyreTro.Os.JalleNex.Socket
{
    public class SocketMessageFactory : ISocketMessageFactory
    {
        public ISocketMessage Create(string message)
        {
            return JsonConvert.DeserializeObject<SocketMessage>(message);
        }
    }
}
