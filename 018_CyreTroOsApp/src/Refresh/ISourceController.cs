using System;

namespace CyreTro.Os.App.Refresh
{
    /// <summary>
    /// Controls one source of a room: its transport, and its presets where it lists them.
    /// </summary>
    public interface ISourceController : IDisposable
    {
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }

        void Play();
        void Pause();
        void Stop();
        void Previous();
        void Next();
        void Seek(uint aSeconds);
        void SeekRelative(int aSeconds);
        void SetRepeat(bool aValue);
        void SetShuffle(bool aValue);
    }
}
