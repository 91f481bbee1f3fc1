using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// What the room plays: its source as a channel and the track's metadata, text and details. Active is false while the room has no source.
    /// </summary>
    public interface IStandardRoomInfo : IDisposable
    {
        IWatchable<bool> Active { get; }
        IWatchable<IInfoChannel> Channel { get; }
        IWatchable<IInfoMetadata> Metadata { get; }
        IWatchable<IInfoMetatext> Metatext { get; }
        IWatchable<IInfoDetails> Details { get; }
    }
}
