namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// Signed in while there is a bearer token; made without one, it is the signed-out status.
    /// </summary>
    public class AuthenticationStatus : IAuthenticationStatus
    {
        public AuthenticationStatus()
        {
        }

        public AuthenticationStatus(string bearerToken)
        {
            BearerToken = bearerToken;
        }

        public bool IsLoggedIn => !string.IsNullOrEmpty(BearerToken);
        public string BearerToken { get; }
        public string Email { get; }
    }
}
