namespace CyreTro.Os.App
{
    /// <summary>
    /// The transport state that a room's transport controller keeps for its source.
    /// </summary>
    public interface IWatchableTransportState
    {
        Watchable<string> TransportState { get; }
        Watchable<bool> Repeat { get; }
        Watchable<bool> Shuffle { get; }
        Watchable<bool> CanPause { get; }
        Watchable<bool> CanSeek { get; }
        Watchable<bool> CanNext { get; }
        Watchable<bool> CanPrev { get; }
        Watchable<bool> HasPlayMode { get; }
        Watchable<bool> HasTransportControl { get; }
    }
}
