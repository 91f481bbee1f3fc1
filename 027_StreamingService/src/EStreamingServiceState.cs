namespace StreamingService
{
    /// <summary>
    /// Overall service state, which drives the status shown to the user.
    /// </summary>
    public enum EStreamingServiceState
    {
        Unknown,                // initial state, only seen on first load
        Unsupported,            // streaming service not supported by the sender in the room
        NotAssociated,          // not associated in a room, cannot pass any details until we have room
        Busy,                   // busy state while establishing individual subscriptions online
        Disabled,               // streaming service disabled in the device
        UPLogin,                // cannot do anything until user & password logged in successfully
        UPLoginError,           // user password login error
        OAuthLogin,             // cannot do anything until OAuth logged in successfully
        OAuthLoginError,        // user OAuth login error
        Available               // user & password logged in successfully
    }
}
