using CyreTro.Os.App;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// The sign-in to the cloud account. Status changes when the user signs in or out, and when
    /// the token is renewed.
    /// </summary>
    public interface IJalleNexAuthentication
    {
        IWatchable<IAuthenticationStatus> Status { get; }
        /// <summary>
        /// Asks for a new bearer token after the cloud refused the current one.
        /// </summary>
        void TryRenewToken();
    }
}
