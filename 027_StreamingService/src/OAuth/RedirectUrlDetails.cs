/*
 * Pairs a success flag with a task yielding OAuthTokenDetails.
 */
using System.Threading.Tasks;

namespace StreamingService.OAuth
{
    public class RedirectUrlDetails
    {
        public bool Success { get; set; }
        public Task<OAuthTokenDetails> CompletionCallback { get; set; }
    }
}
