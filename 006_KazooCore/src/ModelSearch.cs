/*
 * Holds search UI state on the watchable thread: a reference-counted visibility flag, a searching
 * flag, the current search profile and a stream of search terms. The profile follows the selected
 * tile by rewatching that tile's SearchProfile on each selection change, and falls back to an
 * unavailable profile when no tile is selected.
 */
using CyreTro.Os.App;
using System;
using System.Reactive.Subjects;

namespace Kazoo.Core
{
    public class ModelSearch : IModelSearch, IDisposable
    {
        public ModelSearch(IWatchableThread aThread, IStandardTiles aTiles)
        {
            iThread = aThread;

            iRefCount = 0;

            iDisposeHandler = new DisposeHandler();

            iVisible = new Watchable<bool>(aThread, "searchvisible", false);
            iSearching = new Watchable<bool>(aThread, "searching", false);
            iCurrentProfile = new Watchable<ISearchProfile>(aThread, "searchcurrentprofile", new UnavailableSearchProfile(aThread));

            iCurrentTileWatcher = aTiles.SelectedTile.CreateWatcher(tile =>
            {
                // The previous tile's watcher is dropped first so only the newly selected tile's
                // profile can update iCurrentProfile.
                DisposeTileProfileWatcher();

                if (tile.HasValue)
                {
                    iCurrentTileProfileWatcher = tile.Value.SearchProfile.CreateWatcher(profile =>
                    {
                        iCurrentProfile.Update(profile);
                    });
                }
                else
                {
                    iCurrentProfile.Update(new UnavailableSearchProfile(aThread));
                }
            });
            iSearchChangedObservable = new Subject<string>();
        }

        private void DisposeTileProfileWatcher()
        {
            if(iCurrentTileProfileWatcher != null)
            {
                iCurrentTileProfileWatcher.Dispose();
                iCurrentTileProfileWatcher = null;
            }
        }

        public IWatchable<bool> Visible
        {
            get
            {
                return iVisible;
            }
        }

        public IWatchable<bool> Searching
        {
            get
            {
                return iSearching;
            }
        }

        public IWatchable<ISearchProfile> CurrentProfile
        {
            get
            {
                return iCurrentProfile;
            }
        }

        public IObservable<string> WhenSearchChanges => iSearchChangedObservable;

        /// <summary>
        /// Subject.OnNext pushes the term straight to current subscribers on the calling thread.
        /// </summary>
        public void SetSearchChanged(string newSearchTerm) => iSearchChangedObservable.OnNext(newSearchTerm);
        /// <summary>
        /// Counts show requests: two SetVisible(true) calls and one SetVisible(false) leave the
        /// count at 1, so search stays visible until the last caller hides it.
        /// </summary>
        public void SetVisible(bool aVisible)
        {
            iThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (aVisible)
                    {
                        iRefCount++;
                    }
                    else
                    {
                        // iRefCount is unsigned, so a decrement from zero would wrap to
                        // uint.MaxValue and report visible.
                        Do.Assert(iRefCount != 0);
                        iRefCount--;
                    }

                    iVisible.Update(iRefCount != 0);
                });
            });
        }

        public void SetSearching(bool aSearching)
        {
            iThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    iSearching.Update(aSearching);
                });
            });
        }

        public void Dispose()
        {
            // The dispose handler goes first, ahead of the watchables that work scheduled by
            // SetVisible and SetSearching updates.
            iDisposeHandler.Dispose();

            DisposeTileProfileWatcher();
            iCurrentTileWatcher.Dispose();
            iCurrentProfile.Dispose();

            iVisible.Dispose();
            iSearching.Dispose();
        }

        private readonly Watchable<ISearchProfile> iCurrentProfile;
        private readonly Watchable<bool> iVisible;
        private readonly Watchable<bool> iSearching;
        private readonly IWatchableThread iThread;
        private readonly IDisposable iCurrentTileWatcher;
        private readonly DisposeHandler iDisposeHandler;
        private IDisposable iCurrentTileProfileWatcher;
        private readonly Subject<string> iSearchChangedObservable;
        private uint iRefCount;
    }
}
