/*
 * Controller for Radio sources: when the device delivers an IProxyRadio it wraps the radio's
 * preset snapshot for source selection and sets HasSnapshot, and Unsubscribe releases both again.
 */
using System;
using System.Reactive.Linq;

using CyreTro.Os.App.Refresh;


namespace CyreTro.Os.App
{
    internal class SourceControllerRadio : SourceController
    {
        private IProxyRadio iProxyRadio;
        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;

        public SourceControllerRadio(IWatchableThread aThread, ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState, ITransportController aTransportController, meldaTo.ILog aLog)
            : base(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog)
        { }

        protected override void Subscribe()
        {
            base.Subscribe();
            iSource.Device.Create<IProxyRadio>(
                radio =>
                {
                    // Guards against a callback arriving after disposal and against a second proxy
                    // replacing the first.
                    Do.Assert(!iDisposed, "disposed in callback");
                    Do.Assert(iProxyRadio == null, "iProxyRadio != null");
                    iProxyRadio = radio;
                    iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iThread, iSource, radio.Snapshot);
                    iSourceState.HasSnapshot.Update(true);
                },
                cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // Resetting through the base first clears HasSnapshot before the wrapper and proxy go
            // away.
            base.Unsubscribe();
            if (iProxyRadio != null)
            {
                iWatchableSnapshot.Dispose();
                iProxyRadio.Dispose();
                iProxyRadio = null;
            }
        }

        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            // The wrapper exists only after the radio callback has run.
            get { return iWatchableSnapshot.Snapshot; }
        }
    }
}
