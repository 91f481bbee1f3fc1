using System.Collections.Generic;

namespace StreamingService.OAuth
{
    /// <summary>
    /// Keeps each OAuth service's token details between runs.
    /// </summary>
    public interface IOAuthTokenSecureStorage
    {
        void SetTokens(string serviceId, IEnumerable<OAuthTokenDetails> tokens);
        IEnumerable<OAuthTokenDetails> GetTokens(string serviceId);
    }
}
