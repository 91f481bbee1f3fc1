namespace StreamingService
{
    /// <summary>
    /// OAuth login progress as shown to the user.
    /// </summary>
    public enum EOAuthLoginState
    {
        Waiting,            // cannot do any login state until we have sender compatibility
        NotSupported,
        NoToken,            // no login, do not show any login state
        TokenExpired,       // token has expired (probably due to password change)
        LoggedIn            // logged in
    }
}
