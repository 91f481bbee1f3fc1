namespace StreamingService
{
    /// <summary>
    /// Username and password login state, derived from the client's service state.
    /// </summary>
    public enum EUsernamePasswordLoginState
    {
        Waiting,            // must wait until we have a running service discoved online; login attempts will fail before this
        NotSupported,
        NoDetails,          // no username & password set yet
        InvalidDetails,     // username & password incorrect
        LoginError,         // error trying to log in
        LoggingIn,
        LoggedIn
    }
}
