namespace StreamingService.OAuth
{
    /// <summary>
    /// The state of an OAuth token as its owner refreshes it.
    /// </summary>
    public enum EOAuthTokenState
    {
        NoToken,
        TokenPresent,
        TokenExpired,
        TokenRefreshInProgress
    }
}
