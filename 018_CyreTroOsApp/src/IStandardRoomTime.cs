using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The position in the room's track, in seconds. Active is false while the room has no source.
    /// </summary>
    public interface IStandardRoomTime : IDisposable
    {
        IWatchable<bool> Active { get; }
        IWatchable<uint> Seconds { get; }
        IWatchable<uint> Duration { get; }
    }
}
