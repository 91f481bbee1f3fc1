/*
 * Data shape for a socket message, with raw JSON objects for payload and metadata.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.JalleNex.Socket
{
    public class SocketMessage : ISocketMessage
    {
        public string Type { get; set; }
        public JObject Payload { get; set; }
        public JObject Meta { get; set; }
        public bool Error { get; set; }
    }
}
