/*
 * Runs the search screen for one tile. It turns edits to the search text, and changes to that
 * tile's search profile, into one refresh that picks which child view model to show. The Search
 * setter and the profile subscription set up in OnInitialised both call Signal on the moderator,
 * and the moderator's callback schedules Refresh on the model's watchable thread. Refresh shows a
 * no-search, unavailable or tabbed results view model and updates the model's searching flag.
 * While the view model is suspended, Refresh only marks it dirty, and OnResume signals again.
 * Dispose tears down the watchers and the subscription and hides search in the model.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Linq.Expressions;
using CyreTro.Os.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class SearchViewModel:
        NavigableViewModel<MediaEndpointSearchTabbedNavigationParameters>,
        IDisposable
    {
        /// <summary>
        /// Built with kModeratedTimeout and a callback. Text edits, profile changes and resume all
        /// reach Refresh by calling Signal on it.
        /// </summary>
        private readonly ModeratorWaitUntilQuiet iModerator;
        /// <summary>
        /// Not readonly because OnInitialised disposes and replaces it each time it runs.
        /// </summary>
        private IDisposable iTileSearchProfileSubscription;
        private readonly IDisposable iSearchingWatcher;
        private readonly IDisposable iTileWatcher;
        private readonly DisposeHandler iDisposeHandler;

        private string iSearch;
        private bool iAvailable;
        /// <summary>
        /// Set when Refresh runs while suspended. OnResume clears it and signals again so the
        /// skipped refresh still happens.
        /// </summary>
        private bool iVMDirty;
        private bool iSearching;
        /// <summary>
        /// False until the first search profile is handled, which lets that first profile through
        /// even if it matches the current Available and wildcard values.
        /// </summary>
        private bool iLoadedProfile;
        /// <summary>
        /// When true, Refresh appends "*" to the query it passes to the results view model.
        /// </summary>
        private bool appendWildcard;

        private readonly uint kModeratedTimeout = 500;

        // Can be used for testing
        internal Action OnModeratorFired { get; set; }

        public SearchViewModel(IModel aModel)
            : base(aModel)
        {
            iModel.Search.SetVisible(true);

            iDisposeHandler = new DisposeHandler();

            // The callback does not refresh directly. It schedules Refresh, then OnModeratorFired,
            // onto the model's watchable thread.
            iModerator = new ModeratorWaitUntilQuiet(kModeratedTimeout, () => {
                    aModel.WatchableThread.Schedule(() =>
                        {
                            Refresh();
                            var handler = OnModeratorFired;
                            if(handler != null)
                            {
                                handler();
                            }
                        }
                    );
            });

            // Copies the model's searching flag into Searching so bindings see every change.
            iSearchingWatcher = iModel.Search.Searching.CreateWatcher(searching => Searching = searching);

            // Captured by the lambda below. The first selected-tile callback only sets the flag,
            // and every later callback closes this view model.
            bool tilePreviouslySet = false;
            iTileWatcher = iModel.Tiles.SelectedTile.CreateWatcher(tile =>
                {
                    if (tilePreviouslySet)
                    {
                        Close(this);
                    }

                    tilePreviouslySet = true;
                });
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Assigned to the field rather than through the Search setter, so no Signal is sent
            // here. The first refresh waits for a search profile.
            iSearch = Parameters.Search;

            // Drops any earlier subscription so a repeated initialisation never leaves two live
            // profile streams.
            if (iTileSearchProfileSubscription != null)
            {
                iTileSearchProfileSubscription.Dispose();
            }
            // Watches the enabled tiles and picks the one whose Id equals Parameters.TileId;
            // SingleOrDefault throws if two enabled tiles share that id. Only a browsable tile is
            // kept, mapped to its search profile stream. Switch then follows only the latest
            // tile's stream, dropping the previous one.
            iTileSearchProfileSubscription = iModel.Tiles.EnabledTiles.ToObservable()
                .Select(tiles => tiles.SingleOrDefault(t => t.Id == this.Parameters.TileId))
                .OfType<IBrowsableTile>()
                .Select(tile =>
                    {
                        if (tile == null)
                        {
                            return Observable.Empty<ISearchProfile>(); // Convert null tiles into an empty ISearchProfile stream
                        }

                        return tile.SearchProfile.ToObservable();
                    })
                .Switch() // Subscribe to the ISearchProfile watcher for the selected tile
                .Subscribe(p =>
                    {
                        // Example: the first profile, with Available true and AppendWildcard
                        // false, passes because iLoadedProfile is false. An identical second
                        // profile is ignored. A later one with AppendWildcard true passes, updates
                        // both values and signals.
                        if (!iLoadedProfile || p.Available != Available || appendWildcard != p.AppendWildcard)
                        {
                            appendWildcard = p.AppendWildcard;
                            iLoadedProfile = true;
                            Available = p.Available;
                            iModerator.Signal();
                        }
                    });
        }

        public bool Searching
        {
            get { return iSearching; }
            set
            {
                iSearching = value;
                RaisePropertyChanged(() => Searching);
            }
        }

        // Marked as protected virtual to allow override for testing purposes
        protected virtual void Refresh()
        {
            // Runs through iDisposeHandler, which Dispose disposes before anything else.
            iDisposeHandler.WhenNotDisposed(() => 
            {
                if (iIsSuspended)
                {
                    iVMDirty = true;
                }
                else
                {
                    // Tells the model the current text before choosing which child view model to
                    // show.
                    iModel.Search.SetSearchChanged(iSearch);

                    if (Available)
                    {
                        // Three outcomes. Available with empty or null text shows
                        // NoSearchViewModel and clears searching. Available with text shows the
                        // tabbed results and sets searching. Unavailable shows
                        // SearchUnavailableViewModel.
                        if (string.IsNullOrEmpty(iSearch))
                        {
                            ShowViewModel<NoSearchViewModel, NavigationParameters>(new NavigationParameters());
                            iModel.Search.SetSearching(false);
                        }
                        else
                        {
                            iModel.Log.Write("Searching: " + iSearch);
                        
                            ShowViewModel<MyMusicSearchTabbedViewModel, MediaEndpointSearchTabbedNavigationParameters>(new MediaEndpointSearchTabbedNavigationParameters() 
                            {
                                Search = string.Format("{0}{1}", iSearch,  appendWildcard ? "*" : ""),
                                MediaEndpointId = Parameters.MediaEndpointId,
                                MediaEndpointType = Parameters.MediaEndpointType,
                                TileId = Parameters.TileId
                            });
                            iModel.Search.SetSearching(true);
                        }
                    }
                    else
                    {
                        ShowViewModel<SearchUnavailableViewModel, NavigationParameters>(new NavigationParameters());
                        iModel.Search.SetSearching(false);
                    }
                }
            });
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Only re-signals if a refresh was skipped while suspended, so a plain resume does
            // nothing extra.
            if (iVMDirty)
            {
                iVMDirty = false;
                iModerator.Signal();
            }
        }

        public bool Available
        {
            get { return iAvailable; }
            set
            {
                iAvailable = value;
                RaisePropertyChanged(() => Available);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // Cleanup happens only on an explicit Dispose. The disposed flag makes any repeat call
            // a no-op.
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    iDisposeHandler.Dispose();

                    if (iTileSearchProfileSubscription != null)
                    {
                        iTileSearchProfileSubscription.Dispose();
                        iTileSearchProfileSubscription = null;
                    }

                    iTileWatcher.Dispose();

                    iModerator.Dispose();
                    // Reverses the SetVisible(true) from the constructor and clears the model's
                    // searching flag.
                    iModel.Search.SetVisible(false);
                    iModel.Search.SetSearching(false);
                    iSearchingWatcher.Dispose();
                }
            }
        }

        public override bool IsRoot
        {
            get { return false; }
        }

        public string Search
        {
            get { return iSearch; }
            set
            {
                // Equal text sends no signal, so setting "abc" twice gives only one refresh.
                bool changed = iSearch != value;
                if (changed)
                {
                    iSearch = value;
                    iModerator.Signal();
                }
            }

        }
    }
}
