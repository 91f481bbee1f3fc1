using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Sends transport commands for one source (or a device's Transport service) and keeps its transport state.
    /// </summary>
    public interface ITransportController : IDisposable
    {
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
