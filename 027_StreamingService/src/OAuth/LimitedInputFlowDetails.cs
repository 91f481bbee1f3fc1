/*
 * Holds a URI and user auth code, plus a task yielding OAuthTokenDetails.
 */
using System.Threading.Tasks;

namespace StreamingService.OAuth
{
    public class LimitedInputFlowDetails
    {
        public string Uri { get; set; }
        public string UserAuthCode { get; set; }
        public Task<OAuthTokenDetails> CompletionCallback { get; set; }
    }
}
