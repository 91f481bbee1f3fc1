namespace CyreTro.Os.App.Pins
{
    /// <summary>
    /// What the request in a pin's "path" returns, written as the pin's "response" parameter by
    /// ToResponseTypeString (the member name in lower case).
    /// </summary>
    public enum EPinResponseType
    {
        Albums,
        Artists,
        Tracks
    }
}
