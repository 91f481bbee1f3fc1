using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A subscription to OAuth credentials: it hands out a current access token and takes the
    /// long-lived token a sign-in gives.
    /// </summary>
    public interface IOAuthCredentialsSubscription : ICredentialsSubscription
    {
        /// <summary>
        /// forceRefresh fetches a new token even when the held one has not expired.
        /// </summary>
        Task<string> GetAccessToken(CancellationToken cancellationToken, bool forceRefresh = false);
        Task SetLongLivedToken(string tokenId, string refreshToken);
    }
}
