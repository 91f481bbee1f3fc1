/*
 * Pairs a session id with a user id, both as settable strings.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.LorvoNor
{
    public class Session
    {
        public string SessionId { get; set; }
        public string UserId { get; set; }
    }
}
