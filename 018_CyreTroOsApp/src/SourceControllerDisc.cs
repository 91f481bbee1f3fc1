/*
 * Controller for Disc sources: once the device delivers an IProxySdp, it wraps that proxy's
 * snapshot in a WatchableSourceSelectorWatchableSnapshot and sets HasSnapshot, and Unsubscribe
 * disposes both again.
 */
using System;
using System.Reactive.Linq;

using CyreTro.Os.App.Refresh;


namespace CyreTro.Os.App
{
    internal class SourceControllerDisc : SourceController
    {
        private IProxySdp iProxySdp;
        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;

        public SourceControllerDisc(IWatchableThread aThread, ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState, ITransportController aTransportController, meldaTo.ILog aLog)
            : base(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            iSource.Device.Create<IProxySdp>(
                sdp =>
                {
                    // The proxy arrives through a callback, so it asserts the controller was not
                    // disposed meanwhile and that no proxy is held yet.
                    Do.Assert(!iDisposed, "disposed in callback");
                    Do.Assert(iProxySdp == null, "iProxySdp != null");
                    iProxySdp = sdp;
                    iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iThread, iSource, iProxySdp.Snapshot);
                    iSourceState.HasSnapshot.Update(true);
                },
                cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // Base Unsubscribe runs first, cancelling the token and clearing HasSnapshot before
            // the snapshot wrapper and proxy are disposed.
            base.Unsubscribe();
            if (iProxySdp != null)
            {
                iWatchableSnapshot.Dispose();
                iProxySdp.Dispose();
                iProxySdp = null;
            }
        }

        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            // Valid only after the proxy callback has run; before that iWatchableSnapshot is null.
            get { return iWatchableSnapshot.Snapshot; }
        }
    }
}
