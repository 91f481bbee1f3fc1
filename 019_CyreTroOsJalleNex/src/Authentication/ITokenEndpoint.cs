using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// The cloud's OAuth token endpoint: trades a sign-in's access code, or a refresh token, for tokens.
    /// </summary>
    public interface ITokenEndpoint
    {
        Task<RefreshTokenResponse> GetRefreshToken(string authCode, CancellationToken cancellationToken);
        Task<RefreshTokenResponse> RenewRefreshToken(string refreshToken, CancellationToken cancellationToken);
    }
}
