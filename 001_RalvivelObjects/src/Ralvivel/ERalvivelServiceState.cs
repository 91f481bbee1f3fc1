namespace Ralvivel
{
    /// <summary>
    /// Describes current state of the IRalvivelClient interface
    /// </summary>
    public enum ERalvivelServiceState
    {
        /// <summary>
        /// Unknown is default value and is returned if no queries were executed on service yet
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Refreshing means that service is currently trying to query access token from the service backend. 
        /// State is returned when user presses login button on the service web UI
        /// </summary>
        Refreshing,
        /// <summary>
        /// RefreshFailed is used if previous login state expired or was invalidated using logout
        /// </summary>
        RefreshFailed,
        /// <summary>
        /// RequiredLogin is returned if the access token was not valid and login endpoint returned ERalvivelObjectType.Form
        /// with requested user and password fields.
        /// </summary>
        RequiredLogin,
        /// <summary>
        /// InvalidDetails is known if user entered invalid information into login form.
        /// </summary>
        InvalidDetails,
        /// <summary>
        /// Logged in state is returned when user successfully logs in to the service and new access token is saved to the
        /// data.json file, so the client can continue its work
        /// </summary>
        LoggedIn,
        /// <summary>
        /// NoDevice is published while there is no device to serve the service for
        /// </summary>
        NoDevice,
        /// <summary>
        /// Unavailable is published when the device can not use the service
        /// </summary>
        Unavailable
    }
}
