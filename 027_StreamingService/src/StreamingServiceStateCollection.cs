namespace StreamingService
{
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
