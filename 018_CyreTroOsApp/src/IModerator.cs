using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Merges bursts of signals into fewer runs of one action; disposing it stops any run still
    /// due.
    /// </summary>
    public interface IModerator : IDisposable
    {
        void Signal();
    }
}
