namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// Whether the user is signed in to the cloud account, the bearer token the calls to it carry,
    /// and the user's email where it is known.
    /// </summary>
    public interface IAuthenticationStatus
    {
        bool IsLoggedIn { get; }
        string BearerToken { get; }
        string Email { get; }
    }
}
