namespace StreamingService
{
    /// <summary>
    /// What the username and password service needs of its handler besides sign-in.
    /// </summary>
    internal interface IUsernamePasswordHandlerInternal : IServiceEnabledWatcher, IStreamingServiceEndpointFactory
    {
    }
}
