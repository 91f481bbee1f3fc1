using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Plays the room's current source: transport, play modes and what plays next. Active is false while the room has no source.
    /// </summary>
    public interface IStandardRoomController : IDisposable
    {
        IWatchable<bool> Active { get; }
        IWatchable<bool> HasSourceControl { get; }
        IWatchable<string> TransportState { get; }
        IWatchable<bool> CanPause { get; }
        IWatchable<bool> CanStop { get; }
        IWatchable<bool> CanSeek { get; }
        IWatchable<bool> CanNext { get; }
        IWatchable<bool> CanPrev { get; }
        IWatchable<bool> HasPlayMode { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<bool> HasInfoNext { get; }
        IWatchable<IInfoMetadata> InfoNext { get; }

        void Play();
        void Pause();
        void Stop();
        void Previous();
        void Next();
        void Seek(uint aSeconds);
        void SetRepeat(bool aValue);
        void SetShuffle(bool aValue);
    }
}
