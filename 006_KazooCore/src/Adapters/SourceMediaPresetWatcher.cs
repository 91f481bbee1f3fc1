/*
 * Keeps a watchable preset for one topology source that follows whether the group's current source
 * is this one. It starts with an adapter that is neither selected nor playing, and each change of
 * the group source replaces it with a new adapter.
 */
using System;
using CyreTro.Os.App;

namespace Kazoo.Core.Adapters
{
    public class SourceMediaPresetWatcher : IDisposable
    {
        private readonly ITopologySource source;
        private readonly IDisposable groupWatcher;
        private readonly Watchable<IMediaPreset> watchablePreset;
        
        public SourceMediaPresetWatcher(IWatchableThread thread, ITopologySource source)
        {
            this.source = source;
            this.watchablePreset = new Watchable<IMediaPreset>(thread, "SourceMediaPresetWatcher.Preset", new SourceMediaPresetAdapter(source, false, false));
            this.groupWatcher =
                this.source.Group.GroupSource.CreateWatcher(s =>
                    {
                        // Selected and Playing are both set from the same comparison, so they are
                        // true together or false together.
                        this.watchablePreset.Update(new SourceMediaPresetAdapter(source, s == source, s == source));
                    });
        }

        public IWatchable<IMediaPreset> Preset {
            get {
                return this.watchablePreset;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The group watcher is disposed first so no further group change is delivered to
                // the disposed watchable.
                this.groupWatcher.Dispose();
                this.watchablePreset.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
