namespace StreamingService
{
    /// <summary>
    ///     Represents the current state of a Streaming Service
    /// </summary>
    public enum EStreamingServiceState
    {
        /// <summary>
        ///     The state is waiting to be configured
        /// </summary>
        Waiting,

        /// <summary>
        ///     The streaming service is not supported in this scenario.
        /// </summary>
        NotSupported,

        /// <summary>
        ///     There has been a service communication error.
        /// </summary>
        CommunicationError,

        /// <summary>
        ///     This service has been disabled. You will need to enable this to use.
        /// </summary>
        Disabled,

        /// <summary>
        ///     Provided username or password is invalid. Username and password are both required.
        /// </summary>
        InvalidDetails,

        /// <summary>
        ///     The product is not listed on Software licensing. Contact the manufacturer for service details.
        /// </summary>
        UnlicensedProduct,

        /// <summary>
        ///     Proxy authentication is required to reach the service.
        /// </summary>
        ProxyAuthenticationRequired,

        /// <summary>
        ///     The network is not available to be able to communicate with the service.
        /// </summary>
        NetworkUnavailable,

        /// <summary>
        ///     This service has expired. Please contact your service provider and renew your account.
        /// </summary>
        ServiceExpired,

        /// <summary>
        ///     User is authorized and further action is not required.
        /// </summary>
        Authorized,

        /// <summary>
        ///     You are in the process of logging in to the service.
        /// </summary>
        LoggingIn
    }

    /// <summary>
    ///     Represents a StreamingServiceState collection
    /// </summary>
    public class StreamingServiceStateCollection
    {
        /// <summary>
        ///     Creates a Streaming Service State
        /// </summary>
        /// <param name="state">The Service state</param>
        /// <param name="statusMessage">A relative status message for the state</param>
        public StreamingServiceStateCollection(EStreamingServiceState state, string statusMessage)
        {
            // Both values are fixed at construction, and the status message is not checked, so it
            // may be null.
            this.State = state;
            this.StatusMessage = statusMessage;
        }

        /// <summary>
        ///     The current Streaming Service state
        /// </summary>
        public EStreamingServiceState State { get; }

        /// <summary>
        ///     A status message for the state.
        /// </summary>
        public string StatusMessage { get; }
    }
}
