namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Time service: the position in the playing track, in seconds.
    /// </summary>
    public interface IProxyTime : IProxy
    {
        IWatchable<uint> Seconds { get; }
        IWatchable<uint> Duration { get; }
    }
}
