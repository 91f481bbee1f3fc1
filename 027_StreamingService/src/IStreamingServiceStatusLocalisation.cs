/*
 * Declares one status text per service state, each returned by its own method; only Authenticated,
 * LoginError and LoginErrorWithRetry take an argument, a user or a message.
 */
namespace StreamingService
{
    /// <summary>
    /// The status texts a streaming service shows with its state.
    /// </summary>
    public interface IStreamingServiceStatusLocalisation
    {
        string Authenticated(string aUser);
        string InternalError();
        string InvalidLogin();
        string LoggingIn();
        string LoginError(string aMessage);
        string LoginErrorWithRetry(string aMessage);
        string NotAssociated();
        string NotLoggedIn();
        string OAuthNotLoggedIn();
        string OAuthTokenExpired();
        string PlaylistSourceUnavailable();
        string ServiceDisabled();
        string Subscribing();
        string Unsupported();
        string WaitingForRoom();
    }
}
