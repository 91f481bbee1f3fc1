namespace StreamingService
{
    /// <summary>
    /// What the OAuth service needs of its handler besides sign-in.
    /// </summary>
    internal interface IOAuthHandlerInternal : IServiceEnabledWatcher, IStreamingServiceEndpointFactory
    {
    }
}
