namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// Whether the user is signed in to the cloud account, and the bearer token the calls to it carry.
    /// </summary>
    public interface IAuthenticationStatus
    {
        bool IsLoggedIn { get; }
        string BearerToken { get; }
    }
}
