/*
 * Wraps a source's preset snapshot so each preset knows which source it belongs to.
 * WatchableSourceSelectorWatchableSnapshot combines the source's snapshot watchable with the
 * group's current source and republishes a SourceSelectorWatchableSnapshot on each change. That
 * snapshot wraps every preset it reads in a SourceSelectorMediaPreset, which reports playing only
 * when its source is the current one and selects the source before playing.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    internal class SourceSelectorMediaPreset : MediaPreset
    {
        private readonly ITopologySource source;

        private readonly IMediaPreset preset;

        public SourceSelectorMediaPreset(ITopologySource source, bool playing, IMediaPreset preset)
            : base(preset)
        {
            this.source = source;
            this.preset = preset;

            Index = this.preset.Index;
            Selected = this.preset.Selected;
            Buffering = this.preset.Buffering;
            // A preset counts as playing only if the preset says so and its source is the group's
            // current source; a playing preset on an unselected source reports false.
            Playing = this.preset.Playing & playing;
        }

        /// <summary>
        /// Switching the group to this source comes first, then the wrapped preset's own play task
        /// is returned.
        /// </summary>
        public override Task Play() {
            source.Select();

            return preset.Play();
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            return preset.CreateIdentifier();
        }
    }

    internal class SourceSelectorWatchableSnapshot : IWatchableSnapshot<IMediaPreset>
    {
        private readonly ITopologySource source;
        private readonly bool playing;
        private readonly IWatchableSnapshot<IMediaPreset> snapshot;

        /// <summary>
        /// Empty placeholder used as the first published value: Total is 0, Alpha is null and Read
        /// must not be called.
        /// </summary>
        public SourceSelectorWatchableSnapshot()
        {
        }

        public SourceSelectorWatchableSnapshot(ITopologySource source, bool playing, IWatchableSnapshot<IMediaPreset> snapshot)
        {
            this.source = source;
            this.playing = playing;
            this.snapshot = snapshot;
        }

        #region IWatchableSnapshot<IMediaPreset> Members

        public uint Total
        {
            get
            {
                if (snapshot == null)
                {
                    return 0;
                }

                return snapshot.Total;
            }
        }

        public IEnumerable<uint> Alpha
        {
            get
            {
                if (snapshot == null)
                {
                    return null;
                }

                return snapshot.Alpha;
            }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaPreset>> aCallback)
        {
            // Read needs a real snapshot; the placeholder trips this assert.
            Do.Assert(snapshot != null);

            snapshot.Read(aIndex, aCount, aCancellationToken, values => {
                List<IMediaPreset> presets = new List<IMediaPreset>();

                // A null Data yields an empty fragment at aIndex.
                if (values.Data != null) {
                    foreach (IMediaPreset value in values.Data) {
                        if (value != null) {
                            presets.Add(new SourceSelectorMediaPreset(source, playing, value));
                            continue;
                        }

                        // Null entries stay null so positions in the fragment still match indices
                        // from aIndex.
                        presets.Add(null);
                    }
                }

                var watchable = new WatchableFragment<IMediaPreset>(aIndex, presets);

                aCallback(watchable);
            });
        }

        #endregion
    }

    /// <summary>
    /// Owns the combined subscription and the watchable that publishes wrapped snapshots for one
    /// source.
    /// </summary>
    internal class WatchableSourceSelectorWatchableSnapshot : IDisposable
    {
        private readonly DisposeHandler disposeHandler;
        private readonly IWatchableThread thread;
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> watchableSourceSelectorSnapshot;

        private ITopologySource source;
        private IWatchable<IWatchableSnapshot<IMediaPreset>> watchableSnapshot;
        private IDisposable watcher;

        public WatchableSourceSelectorWatchableSnapshot(IWatchableThread thread,
            ITopologySource source, IWatchable<IWatchableSnapshot<IMediaPreset>> watchableSnapshot)
        {
            this.disposeHandler = new DisposeHandler();
            this.thread = thread;
            this.source = source;
            this.watchableSnapshot = watchableSnapshot;

            watchableSourceSelectorSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(
                this.thread,
                "Snapshot",
                new SourceSelectorWatchableSnapshot()
            );

            // CombineLatest emits only after both the snapshot and the group's source have
            // produced a value, so the placeholder stays published until then; afterwards a change
            // on either side publishes a fresh wrapper.
            watcher = this.watchableSnapshot.ToObservable().CombineLatest(this.source.Group.GroupSource.ToObservable(),
                (_snapshot, _source) => new { Snapshot = _snapshot, Source = _source }).Subscribe(r =>
                {
                    watchableSourceSelectorSnapshot.Update(new SourceSelectorWatchableSnapshot(this.source,
                        r.Source == this.source, r.Snapshot));
                }
            );
        }

        public void Dispose()
        {
            // Marks disposed first, then releases the subscription on the watchable thread, then
            // disposes the published watchable.
            disposeHandler.Dispose();

            thread.Execute(() =>
            {
                watcher.Dispose();
            });

            watchableSourceSelectorSnapshot.Dispose();
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                using (disposeHandler.Lock())
                {
                    return watchableSourceSelectorSnapshot;
                }
            }
        }
    }
}
