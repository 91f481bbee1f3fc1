using CyreTro.Os.App;

namespace StreamingService.OAuth
{
    /// <summary>
    /// OAuth credentials: the state of the chosen token and its id.
    /// </summary>
    public interface IOAuthCredentials : ICredentials
    {
        EOAuthTokenState TokenState { get; }
        string TokenId { get; }
    }
}
