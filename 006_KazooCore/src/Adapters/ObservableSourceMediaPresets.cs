/*
 * Turns a watchable list of topology sources into an observable list of their current media
 * presets, one per source. The result is held in a BehaviorSubject that starts with an empty list,
 * so a new subscriber gets the latest list straight away. Dispose ends the upstream subscription
 * before disposing the subject, and a repeated call does nothing.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CyreTro.Os.App;

namespace Kazoo.Core.Adapters
{
    internal class ObservableSourceMediaPresets : IDisposable
    {
        private readonly IDisposable watcherSources; 
        private readonly BehaviorSubject<System.Collections.Generic.IEnumerable<IMediaPreset>> presets;
        private bool disposed = false;
        
        public ObservableSourceMediaPresets(IWatchableThread thread, IWatchable<System.Collections.Generic.IEnumerable<ITopologySource>> sources)
        {
            this.presets = new BehaviorSubject<System.Collections.Generic.IEnumerable<IMediaPreset>>(Enumerable.Empty<IMediaPreset>());
            // For each new source list, one SourceMediaPresetWatcher per source is made through
            // Observable.Using, so it lives only while its preset stream is subscribed. Switch
            // drops the previous list's streams, which disposes their watchers. CombineLatest
            // waits until every watcher has reported, and StartWith publishes an empty list first,
            // so subscribers see an empty list rather than the old presets in the meantime.
            this.watcherSources = sources.
                ToObservable().
                Select(srcs => 
                       srcs.Select(source =>
                        Observable.Using(() => new SourceMediaPresetWatcher(thread, source), src => src.Preset.ToObservable()))).
                Select(srcs => srcs.CombineLatest()).
                Select(srcs => srcs.StartWith<System.Collections.Generic.IEnumerable<IMediaPreset>>(Enumerable.Empty<IMediaPreset>())).
                Switch().
                Subscribe(srcs => this.presets.OnNext(srcs));
        }

        public IObservable<System.Collections.Generic.IEnumerable<IMediaPreset>> Presets
        {
            get
            {
                return this.presets;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    this.watcherSources.Dispose();
                    this.presets.Dispose();
                }
            }
        }
    }
}
