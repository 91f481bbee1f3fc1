/*
 * Groups the nine watchables that make up a transport state, all bound to one watchable thread.
 * Transport controllers write into them, while room controllers expose them as read-only
 * watchables. The concrete Watchable type is exposed so that writers can call Update. Dispose
 * releases all nine.
 */
using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The transport state of a room's source, stopped with every capability off until a
    /// transport controller fills it.
    /// </summary>
    internal class WatchableTransportState : IWatchableTransportState, IDisposable
    {
        public WatchableTransportState(IWatchableThread aThread)
        {
            // App.TransportState is written out in full because, inside this class, the bare name
            // would bind to the TransportState property rather than the type.
            TransportState = new Watchable<string>(aThread, "TransportState", App.TransportState.kStopped);
            Repeat = new Watchable<bool>(aThread, "Repeat", false);
            Shuffle = new Watchable<bool>(aThread, "Shuffle", false);
            CanPause = new Watchable<bool>(aThread, "CanPause", false);
            CanSeek = new Watchable<bool>(aThread, "CanSeek", false);
            CanNext = new Watchable<bool>(aThread, "CanNext", false);
            CanPrev = new Watchable<bool>(aThread, "CanPrev", false);
            HasPlayMode = new Watchable<bool>(aThread, "HasPlayMode", false);
            // Starts false, so the room reports no transport control until a controller sets it.
            HasTransportControl = new Watchable<bool>(aThread, "HasTransportControl", false);
        }

        public Watchable<string> TransportState { get; }
        public Watchable<bool> Repeat { get; }
        public Watchable<bool> Shuffle { get; }
        public Watchable<bool> CanPause { get; }
        public Watchable<bool> CanSeek { get; }
        public Watchable<bool> CanNext { get; }
        public Watchable<bool> CanPrev { get; }
        public Watchable<bool> HasPlayMode { get; }
        public Watchable<bool> HasTransportControl { get; }

        public void Dispose()
        {
            TransportState.Dispose();
            Repeat.Dispose();
            Shuffle.Dispose();
            CanPause.Dispose();
            CanSeek.Dispose();
            CanNext.Dispose();
            CanPrev.Dispose();
            HasPlayMode.Dispose();
            HasTransportControl.Dispose();
        }
    }
}
