using System;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace StreamingService.OAuth
{
    /// <summary>
    /// A signed-in user's token for one service, kept fresh by its owner.
    /// </summary>
    public interface IOAuthToken : IDisposable
    {
        /// <summary>
        /// Tells of each new refresh token.
        /// </summary>
        IObservable<string> RefreshTokenSubject { get; }
        string ServiceId { get; }
        string Username { get; }
        string TokenId { get; }
        IWatchable<EOAuthTokenState> TokenState { get; }
        string RefreshToken { get; }
        Task<string> GetAccessToken(CancellationToken cancellationToken, bool forceRefresh = false);
        Task Clear();
    }
}
