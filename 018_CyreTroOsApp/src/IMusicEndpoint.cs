namespace CyreTro.Os.App
{
    /// <summary>
    /// The media server chosen for music; Endpoint is null when it is not Enabled.
    /// </summary>
    public interface IMusicEndpoint
    {
        bool Enabled { get; }
        IProxyMediaEndpoint Endpoint { get; }
    }
}
