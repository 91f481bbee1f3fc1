/*
 * Holds the login state that the client reads: an authenticated flag, plus the user and session
 * ids sent with favourite requests.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.LorvoNor
{
    public class LorvoNorCredentials : IStreamingServiceCredentials
    {
        public bool IsAuthenticated { get; set; }
        public string SessionId { get; set; }
        public string UserId { get; set; }
        public bool IsPaidSubscription { get; set; }
    }
}
