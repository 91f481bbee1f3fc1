/*
 * Exposes the combined source presets from ObservableSourceMediaPresets as a watchable, pageable
 * snapshot. The watchable starts with an empty snapshot; on the watchable thread the adapter
 * subscribes to the preset stream and wraps each emitted list in a new PresetsWatchableSnapshot
 * passed to Update. The disposed flag lets the scheduled subscription be skipped when the adapter
 * is disposed before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace Kazoo.Core.Adapters
{
    internal class SourcePresetsSnapshotAdapter : IDisposable
    {
        private class PresetWatchableFragment : IWatchableFragment<IMediaPreset>
        {
            public PresetWatchableFragment(uint index, IEnumerable<IMediaPreset> presets)
            {
                Data = presets;
                Index = index;
            }
            
            public IEnumerable<IMediaPreset> Data { get; private set; }

            public uint Index { get; private set; }
        }

        private class PresetsWatchableSnapshot : IWatchableSnapshot<IMediaPreset>
        {
            private readonly IEnumerable<IMediaPreset> presets;
            
            public PresetsWatchableSnapshot(IEnumerable<IMediaPreset> presets)
            {
                this.presets = presets;
            }
            
            public IEnumerable<uint> Alpha {
                get {
                    return null;
                }
            }
            
            public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaPreset>> aCallback)
            {
                // Skip and Take are deferred, so the fragment's Data is evaluated only when
                // enumerated; reading index 2, count 3 from four presets yields the third and
                // fourth presets with Index 2.
                aCallback(new PresetWatchableFragment(aIndex, this.presets.Skip((int)aIndex).Take((int)aCount)));
            }
            
            public uint Total {
                get {
                    // Count enumerates the stored presets each time Total is read.
                    return (uint)this.presets.Count();
                }
            }
        }
        
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> watchableSnapshot;
        private readonly ObservableSourceMediaPresets observable;

        private IDisposable subscription;
        private bool disposed = false;

        public SourcePresetsSnapshotAdapter(IWatchableThread thread, IWatchable<IEnumerable<ITopologySource>> sources)
        {
            this.watchableSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "WatchableSnapshotSourceAdapter", new PresetsWatchableSnapshot(Enumerable.Empty<IMediaPreset>()));
            this.observable = new ObservableSourceMediaPresets(thread, sources);
            // Subscribing on the watchable thread makes the subject's immediate replay of its
            // current list, and so the first Update, run there.
            thread.Schedule(() =>
                 {
                    if (!disposed)
                    {
                         this.subscription = this.observable.Presets.Subscribe(presets => this.watchableSnapshot.Update(new PresetsWatchableSnapshot(presets)));
                    }
                 });
        }
        
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot {
            get {
                return this.watchableSnapshot;
            }
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposed = true;
                // The subscription is null if the scheduled work has not run yet; setting disposed
                // first makes that work skip subscribing.
                this.subscription?.Dispose();
                this.observable.Dispose();
                this.watchableSnapshot.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
