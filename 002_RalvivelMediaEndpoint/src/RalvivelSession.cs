/*
 * Runs the list, browse and search requests of one session against the client and publishes each
 * result as the session's Snapshot. Every request goes through Run, which awaits the load with the
 * session's cancellation token. On the watchable thread it then swaps in a new watchable snapshot
 * and calls the caller back. Failures from a load, from the snapshot itself, or from the
 * unsupported Link and Match calls all reach the Error handler through OnError on the watchable
 * thread. Dispose cancels the token, which ends requests that honour it and stops any later
 * callback or error from being delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Ralvivel.Objects;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Ralvivel.MediaEndpoint
{
    /// <summary>
    /// A browsing session on a Ralvivel service. List gives the root listing, Browse follows an
    /// item's link, Search gives one container for each kind of item found. A collection that
    /// pages is read through PagingRalvivelSnapshot.
    /// </summary>
    internal sealed class RalvivelSession : IMediaEndpointSession
    {
        private readonly IWatchableThread thread;
        private readonly IRalvivelClient client;
        private readonly ITagManager tagManager;
        private readonly RalvivelMediaDatumFactory factory;
        /// <summary>
        /// Serves twice: its token cancels client calls, and its cancelled state is checked before
        /// any callback or error is delivered.
        /// </summary>
        private readonly CancellationTokenSource disposed = new CancellationTokenSource();

        /// <summary>
        /// Set only through the write-only Error property; while it is null, errors are dropped.
        /// </summary>
        private System.Action<Exception> error;

        public RalvivelSession(IWatchableThread thread, IRalvivelClient client, ITagManager tagManager, RalvivelMediaDatumFactory factory)
        {
            this.thread = thread;
            this.client = client;
            this.tagManager = tagManager;
            this.factory = factory;
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot { get; private set; }

        public System.Action<Exception> Error { set { error = value; } }

        /// <summary>
        /// The root listing, less the search and logout endpoints; the tag is not used.
        /// </summary>
        public void List(ITag aTag, System.Action aCallback)
        {
            // On success the callback runs; on failure only the error handler does, never both.
            Run(async ct => ListOf((await client.GetRootBrowseTree(ct)).Where(x => !x.IsSearchEndpoint() && !x.IsLogoutEndpoint())), aCallback);
        }

        public void Browse(IMediaDatum aDatum, System.Action aCallback)
        {
            Run(async ct =>
            {
                // A datum without a Browse.Link tag yields a null link, which is passed on to the
                // client as is.
                var reply = await client.GetContainerContents(aDatum[tagManager.Browse.Link]?.Value, ct);
                // A reply that is not browsable, or has no content, throws here; Run catches it
                // and reports it through the error handler, with the reply's type and id in the
                // message.
                var collection = reply.AsBrowsable()?.BrowseContent ?? throw new Exception($"Can not browse {reply.Type} {reply.ItemId}");
                // A collection that pages is read lazily through the client as the snapshot is
                // walked; any other collection is turned into one list now.
                return collection.CanPage
                    ? new PagingRalvivelSnapshot(client, collection, factory.CreateContainer)
                    : ListOf(collection.Entries);
            }, aCallback);
        }

        public void Link(ITag aTag, string aValue, System.Action aCallback)
        {
            OnError(new NotSupportedException("Ralvivel has no links"));
        }

        public void Match(ITag aTag, string aValue, System.Action aCallback)
        {
            OnError(new NotSupportedException("Ralvivel has no matches"));
        }

        public void Search(string aValue, System.Action aCallback)
        {
            Run(async ct =>
            {
                // The five searches run at once; WhenAll faults if any one of them faults, so one
                // failed kind gives an error instead of partial results. The results keep this
                // order: tracks, albums, artists, playlists, radio.
                var results = await Task.WhenAll(client.SearchTracks(aValue, ct), client.SearchAlbums(aValue, ct), client.SearchArtists(aValue, ct),
                    client.SearchPlaylists(aValue, ct), client.SearchRadio(aValue, ct));
                // Kinds with no entries are dropped, and so is a result with no browsable content,
                // since a null count compared with 0 is false. For example, 3 tracks and 0 albums
                // give only the tracks container.
                return ListOf(results.Where(x => x.AsBrowsable()?.BrowseContent?.Entries.Count > 0));
            }, aCallback);
        }

        /// <summary>
        /// Each top-level item becomes one container datum; ToList runs the factory once, now,
        /// rather than each time the snapshot is read.
        /// </summary>
        private ISnapshot<IMediaDatum> ListOf(IEnumerable<IRalvivelObject> items) =>
            new ListSnapshot<IMediaDatum>(items.Select(factory.CreateContainer).ToList());

        /// <summary>
        /// Replaces Snapshot and calls back on the watchable thread, unless the session was
        /// disposed meanwhile.
        /// </summary>
        private async void Run(Func<CancellationToken, Task<ISnapshot<IMediaDatum>>> load, System.Action callback)
        {
            // Run is async void, so this catch is the only place its failures go; it covers the
            // load and the call to Schedule, but not the work queued on the watchable thread.
            try
            {
                var snapshot = await load(disposed.Token);
                thread.Schedule(() =>
                {
                    // Checked on the watchable thread because Dispose can happen between the load
                    // finishing and this work running.
                    if (!disposed.IsCancellationRequested)
                    {
                        // The items already are datums, so the map is the identity; snapshot
                        // errors go to the same OnError path.
                        Snapshot = new WatchableSnapshot<IMediaDatum>(thread, snapshot, x => x, OnError, null);
                        callback();
                    }
                });
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private void OnError(Exception e)
        {
            thread.Schedule(() =>
            {
                if (!disposed.IsCancellationRequested)
                    error?.Invoke(e);
            });
        }

        public void Dispose()
        {
            // Only cancels; the last Snapshot is left as it was.
            disposed.Cancel();
        }
    }
}
