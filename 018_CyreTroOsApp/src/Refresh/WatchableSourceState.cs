using System;

namespace CyreTro.Os.App.Refresh
{
    /// <summary>
    /// What a room's source controller keeps: no presets and nothing next until it fills them.
    /// </summary>
    internal class WatchableSourceState : IWatchableSourceState, IDisposable
    {
        public WatchableSourceState(IWatchableThread aThread)
        {
            HasSnapshot = new Watchable<bool>(aThread, "HasSnapshot", false);
            HasInfoNext = new Watchable<bool>(aThread, "HasInfoNext", false);
            InfoNext = new Watchable<IInfoMetadata>(aThread, "InfoNext", null);
        }

        public Watchable<bool> HasSnapshot { get; }
        public Watchable<bool> HasInfoNext { get; }
        public Watchable<IInfoMetadata> InfoNext { get; }

        public void Dispose()
        {
            HasSnapshot.Dispose();
            HasInfoNext.Dispose();
            InfoNext.Dispose();
        }
    }
}
