using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A subscription to credentials the device's Credentials service holds, which can also be
    /// set, enabled and used to log in.
    /// </summary>
    public interface ICredentialsServiceSubscription : ICredentialsSubscription
    {
        Task Set(string aUsername, string aPassword);
        Task SetEnabled(bool aEnabled);
        /// <summary>
        /// The login token for the service.
        /// </summary>
        Task<string> Login();
        /// <summary>
        /// Replaces the current login token with a new one.
        /// </summary>
        Task<string> ReLogin();
    }
}
