/*
 * JSON shape of the session creation reply: a list of links, each a relation name and a relative
 * href.
 */
using Newtonsoft.Json;

namespace CyreTro.Os.JalleNex.Socket
{   
    public sealed class SocketSessionsConnectResponse
    {
        [JsonProperty("links")] 
        public SocketSessionsEndpointLink[] Endpoints { get; set; }
    }
    
    public sealed class SocketSessionsEndpointLink
    {
        [JsonProperty("rel")]
        public string Relation { get; set; }
        [JsonProperty("href")]
        public string Endpoint { get; set; }
    }
}
