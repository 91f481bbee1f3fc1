/*
 * Controller for Playlist sources: when the device delivers an IProxyPlaylist it publishes the
 * playlist snapshot wrapped for source selection. It also keeps HasInfoNext and InfoNext in the
 * source state in step with the playlist's next-track info and the transport's shuffle flag.
 */
using System;
using System.Net.Http;

using CyreTro.Os.App.Refresh;


namespace CyreTro.Os.App
{
    internal class SourceControllerPlaylist : SourceController
    {
        private IProxyPlaylist iPlaylist;
        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;
        private IDisposable iWatcherInfoNext;
        private IDisposable iWatcherShuffle;

        public SourceControllerPlaylist(IWatchableThread aThread, ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState, ITransportController aTransportController, meldaTo.ILog aLog)
            : base(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            iSource.Device.Create<IProxyPlaylist>(
                playlist =>
                {
                    Do.Assert(!iDisposed, "disposed in callback");
                    Do.Assert(iPlaylist == null, "iPlaylist != null");
                    iPlaylist = playlist;
                    iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iThread, iSource, playlist.Snapshot);
                    // Next-track info counts only when shuffle is off and the playlist reports it
                    // enabled; for example, shuffle on with InfoNext enabled gives false.
                    Func<bool> hasInfoNext = () => !iTransportState.Shuffle.Value && iPlaylist.InfoNext.Value.Enabled;
                    iWatcherInfoNext = iPlaylist.InfoNext.CreateWatcher(info =>
                    {
                        iSourceState.HasInfoNext.Update(hasInfoNext());
                        iSourceState.InfoNext.Update(info);
                    });
                    // A shuffle change recomputes HasInfoNext too, because the rule reads both
                    // values.
                    iWatcherShuffle = iTransportState.Shuffle.CreateWatcher(state => iSourceState.HasInfoNext.Update(hasInfoNext()));
                    iSourceState.HasSnapshot.Update(true);
                },
                cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // The token and flags are reset first; the two watchers are then disposed before the
            // snapshot wrapper and the playlist proxy they read from.
            base.Unsubscribe();
            if (iPlaylist != null)
            {
                iWatcherInfoNext.Dispose();
                iWatcherShuffle.Dispose();
                iWatchableSnapshot.Dispose();
                iPlaylist.Dispose();
                iPlaylist = null;
            }
        }

        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            // Null until the playlist callback has run.
            get { return iWatchableSnapshot.Snapshot; }
        }
    }
}
