namespace StreamingService.OAuth
{
    /// <summary>
    /// Makes the tokens of one service, from a fresh token or from stored details.
    /// </summary>
    public interface IOAuthTokenFactory
    {
        IOAuthToken Create(CyreTro.MediaEndpoint.Support.OAuthToken token, string tokenId, string username);
        IOAuthToken Create(OAuthTokenDetails details);
    }
}
