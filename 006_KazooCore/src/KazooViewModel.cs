/*
 * Drives the main screen: it mirrors the model's enabled tiles into three observable lists of
 * TileItem wrappers, follows the selected tile, and navigates to a child view model chosen from
 * the tile's type and its service's last state. It also publishes room, listener, news and update
 * state for binding. OnInitialised wires the watchers, Rx subscriptions and messenger tokens, and
 * their callbacks write shared fields such as iTile, the per-service states and pinsState before
 * navigating. A navigation requested while suspended or while search is visible only sets
 * iTileVMDirty, and OnResume or the closing of search replays it. Dispose releases everything
 * OnInitialised created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Kazoo.Core.Messages;
using Kazoo.Core.Models;
using Kazoo.Core.Models.Newsfeed;
using Kazoo.Core.Pins;
using Kazoo.Core.Playlists;
using Kazoo.Core.ViewModels.Types;
using ohAutoUpdate;
using CyreTro.Os;
using CyreTro.Os.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;
using garviZo;
using StreamingService;

namespace Kazoo.Core
{
    /// <summary>
    /// Lifecycle: the constructor fixes the identity and default states, OnInitialised subscribes,
    /// OnResume replays deferred work, and Dispose unsubscribes and disposes the tile items.
    /// </summary>
    public class KazooViewModel : NavigableViewModel<NavigationParameters>, IDisposable
    {
        /// <summary>
        /// Bindable wrapper around one ITile. Title and subtitle follow the tile through watchers,
        /// and each subclass picks its image key through SetImageUrl. In this file items come from
        /// Create and belong to the collection holding them, which disposes them when they leave
        /// it.
        /// </summary>
        public abstract class TileItem : NavigableViewModel<NavigationParameters>, IDisposable
        {
            /// <summary>
            /// Picks the subclass from the tile's interface. A tile implementing IBrowsableTile
            /// becomes a BrowsableTileItem, even if it is also a preset, because that test comes
            /// first. Resume is called before the item is returned, so callers receive an already
            /// resumed view model.
            /// </summary>
            internal static TileItem Create(ITile aTile)
            {
                if (aTile is IBrowsableTile)
                {
                    var browsableTile = new BrowsableTileItem(aTile as IBrowsableTile);
                    browsableTile.Resume();
                    return browsableTile;
                }

                Do.Assert(aTile is IPresetTile);

                var presetItem = new PresetTileItem(aTile as IPresetTile);
                presetItem.Resume();
                return presetItem;
            }

            /// <summary>
            /// Order matters here: iTile is assigned before SetImageUrl runs. That virtual call
            /// runs the subclass override before the subclass constructor body, so an override can
            /// rely only on iTile and on default field values; for example, iSelected is still
            /// false. IsBrowsable starts false, and BrowsableTileItem sets it true afterwards.
            /// </summary>
            public TileItem(ITile aTile)
            {
                Do.Assert(aTile != null);

                iTile = aTile;

                // Title and SubTitle change only through these two watchers, and each change
                // raises PropertyChanged for the binding.
                iWatcherTitle = aTile.Title.CreateWatcher(title => { Title = title; });

                iWatcherSubTitle = aTile.SubTitle.CreateWatcher(subtitle => { SubTitle = subtitle; });

                IsBrowsable = false;

                SetImageUrl();
            }

            public override bool IsRoot => false;

            public void Dispose()
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only the managed path does work, and the flag turns repeat calls into no-ops. The
            /// flag is private to TileItem, so each subclass keeps its own flag and guards its own
            /// resources separately.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (!disposed)
                    {
                        disposed = true;

                        iWatcherTitle.Dispose();
                        iWatcherSubTitle.Dispose();
                    }
                }
            }

            /// <summary>
            /// SynchroniseLists uses this to match existing items against source tiles through the
            /// tiles' equality.
            /// </summary>
            public ITile Tile => iTile;

            public string Title
            {
                get
                {
                    return iTitle;
                }
                private set
                {
                    iTitle = value;
                    RaisePropertyChanged(() => Title);
                }
            }

            public string SubTitle
            {
                get
                {
                    return iSubTitle;
                }
                private set
                {
                    iSubTitle = value;
                    RaisePropertyChanged(() => SubTitle);
                }
            }

            /// <summary>
            /// Holds the key chosen by the subclass's SetImageUrl, for example "radio" or
            /// "selected_radio".
            /// </summary>
            public string ImageUrl
            {
                get
                {
                    return iImageUrl;
                }
                protected set
                {
                    iImageUrl = value;
                    RaisePropertyChanged(() => ImageUrl);
                }
            }

            /// <summary>
            /// Only BrowsableTileItem sets this true, so views can branch on it without testing the
            /// type.
            /// </summary>
            public bool IsBrowsable
            {
                get
                {
                    return iIsBrowsable;
                }
                protected set
                {
                    iIsBrowsable = value;
                    RaisePropertyChanged(() => IsBrowsable);
                }
            }

            /// <summary>
            /// Called from the TileItem constructor and, for browsable items, whenever Selected
            /// changes. Implementations must therefore cope with running before their own
            /// constructor body.
            /// </summary>
            protected abstract void SetImageUrl();

            protected ITile iTile;
            private string iTitle;
            private string iSubTitle;
            private string iImageUrl;
            private bool iIsBrowsable;
            private readonly IDisposable iWatcherTitle;
            private readonly IDisposable iWatcherSubTitle;
            private bool disposed;
        }

        /// <summary>
        /// Every service state starts as NotAssociated, so showing a service before its first state
        /// arrives lands on BusyViewModel. pinsState stays null until the first pins emission. The
        /// three collections are tied to the model's WatchableThread. fetchTabsSupported is read
        /// from FeatureToggles once, here, and is not read again.
        /// </summary>
        public KazooViewModel(IModel aModel)
            : base(aModel)
        {
            iModel = aModel;
            Parameters.Id = kViewModelId;
            iRoomStatus = new RoomStatus(aModel.Settings.Room);
            iTiles = new TrulyObservableCollection<TileItem>(aModel.WatchableThread);
            iBrowsableTiles = new TrulyObservableCollection<TileItem>(aModel.WatchableThread);
            iConfiguredInputTiles = new TrulyObservableCollection<TileItem>(aModel.WatchableThread);
            pinsState = null;
            iTidalState = EStreamingServiceState.NotAssociated;
            iQobuzState = EStreamingServiceState.NotAssociated;
            iTuneInState = EStreamingServiceState.NotAssociated;
            iLorvoNorState = EStreamingServiceState.NotAssociated;
            iDeezerState = EStreamingServiceState.NotAssociated;
            iRalvivelRadioState = EStreamingServiceState.NotAssociated;
            fetchTabsSupported = Mvx.Resolve<FeatureToggles>().UseCyreTroFetchTabs;
        }

        /// <summary>
        /// Each subscription handle is kept in a field so that Dispose can release it. The update
        /// and newsfeed watchers are started last.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Keeps iMusicEndpoint current for ShowMusicEndpointViewModel, using the endpoint
            // registered under the id "music".
            iMusicEndpointWatcher = iModel.MediaEndpointManager.MediaEndpoint("music").CreateWatcher(UpdateMusicEndpoint);
            // Each service's CombinedState is reduced to its State, and the handler is posted
            // through WatchableThread.Schedule. The state fields and the navigation they trigger
            // are therefore touched from that thread, not from whichever thread the observable
            // emits on.
            iTidalStateWatcher = iModel.Tidal.CombinedState
                .Select(x => x.State)
                .Subscribe(x => iModel.WatchableThread.Schedule(() => UpdateTidalState(x)));

            // Deezer and ralvivel watchers exist only behind this toggle, which is why Dispose
            // treats them with null checks.
            if (Mvx.Resolve<FeatureToggles>().EnableRalvivel)
            {
                iDeezerStateWatcher = iModel.Deezer.CombinedState
                    .Select(x => x.State)
                    .Subscribe(x => iModel.WatchableThread.Schedule(() => UpdateDeezerState(x)));
                iRalvivelRadioStateWatcher = iModel.RalvivelRadio.CombinedState
                    .Select(x => x.State)
                    .Subscribe(x => iModel.WatchableThread.Schedule(() => UpdateRalvivelRadioState(x)));
            }

            iQobuzStateWatcher = iModel.Qobuz.CombinedState
                .Select(x => x.State)
                .Subscribe(x => iModel.WatchableThread.Schedule(() => UpdateQobuzState(x)));
            iLorvoNorStateWatcher = iModel.LorvoNor.CombinedState
                .Select(x => x.State)
                .Subscribe(x => iModel.WatchableThread.Schedule(() => UpdateLorvoNorState(x)));
            iTuneInStateWatcher = iModel.TuneIn.CombinedState
                .Select(x => x.State)
                .Subscribe(x => iModel.WatchableThread.Schedule(() => UpdateTuneInState(x)));

            // DistinctUntilChanged lets through only changes of the Subscribing flag, so other
            // PinsState changes never reach UpdatePinsState. Unlike the service states, this
            // handler is not rescheduled onto WatchableThread.
            pinsStateWatcher = iModel.PinsManager.State
                .ToObservable()
                .DistinctUntilChanged(state => state.Subscribing)
                .Subscribe(UpdatePinsState);

            // The room watchable mapped to the room itself, or to null when there is none; each of
            // the pipelines below starts from it.
            var currentRoom = iModel.Room.ToObservable().Select(room => room?.Room);

            iObservableSubscriptions = new CompositeDisposable();

            // A room change resets Listeners to 0 straight away; the housemate count below
            // replaces it once the new room's listeners are known.
            iObservableSubscriptions.Add(currentRoom.Subscribe(room => {
                iRoomStatus.Room = room;
                iRoomStatus.Listeners = 0;
                RaisePropertyChanged(() => RoomStatus);
            }));

            // Switch follows only the latest room's standby stream and drops the previous room's.
            // When the room or its Standby is null, the inner stream is empty, so IsStandby keeps
            // its last value instead of resetting. Only eAllInStandby counts as standby; every
            // other state maps to false.
            iObservableSubscriptions.Add(currentRoom.Select(room => room?.Standby == null ? Observable.Empty<EStandby?>() : room.Standby.ToObservable().Select(s => (EStandby?)s))
                                                    .Switch()
                                                    .Subscribe(standby =>
                                                    {
                                                        iRoomStatus.IsStandby = standby == EStandby.eAllInStandby;
                                                        RaisePropertyChanged(() => RoomStatus);
                                                    }));

            var currentRoomName = currentRoom.Select(room => room == null ? string.Empty : room.Name);
            // Counts the listeners of the room's zone sender by following room, then sender. The
            // selectors return null for a missing sender or a null Sender, and a null list counts
            // as 0. The merged 0 for each room change makes the count drop to zero as soon as the
            // room changes, before the new room's listeners report.
            var allHousemateCount = currentRoom
                .SwitchSafe(room => room?.ZoneSender, (IZoneSender)null)
                .SwitchSafe(sender => sender?.Sender == null ? null : sender.Listeners, (IEnumerable<IStandardRoom>)null)
                .Select(items => items?.Count() ?? 0)
                .Merge(currentRoom.Select(room => 0));

            iObservableSubscriptions.Add(allHousemateCount.Subscribe(listenerCount =>
            {
                ListenerCount = listenerCount;
                iRoomStatus.Listeners = listenerCount;
                RaisePropertyChanged(() => RoomStatus);
            }));

            // Produces a value once both streams have one. For example, "Kitchen" with 2 gives
            // "Kitchen +2" and with 0 gives "Kitchen". An empty or whitespace name gives an empty
            // string whatever the count.
            iObservableSubscriptions.Add(currentRoomName.CombineLatest(allHousemateCount, (roomName, listenerCount) =>
            {
                if (string.IsNullOrWhiteSpace(roomName))
                {
                    return string.Empty;
                }
                else if (listenerCount > 0)
                {
                    return $"{roomName} +{listenerCount}";
                }
                else
                {
                    return roomName;
                }
            }).Subscribe(name => RoomNameAndListenerCount = name));

            // Skips null and Job.Empty jobs, jobs without a URL, and forced-contact jobs. Any
            // other job has its URL logged and then shown, or held until the view resumes.
            iRegisterWatcher = iModel.Registration.Action.CreateWatcher(j =>
            {
                if (j != null &&
                    j != Job.Empty &&
                    !string.IsNullOrEmpty(j.Url) &&
                    !j.ForcedContact)
                {
                    iModel.Log.Write("Registration Action updated: " + j.Url);
                    ShowRegisterNotificationVM(j.Url);
                }
            });

            // Resolved once and captured by the watcher and subscription closures below.
            IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();

            iEnabledTilesWatcher = iModel.Tiles.EnabledTiles.CreateWatcher(tiles =>
            {
                // Library tiles are ordered with tileComparer. The sort is stable, so tiles whose
                // subtitles compare equal keep the order EnabledTiles gave them.
                List<ITile> musicTiles = new List<ITile>();
                List<ITile> inputTiles = new List<ITile>();

                // Splits on the concrete MyMusicTile type. Music tiles are sorted, and every other
                // tile keeps its incoming order after them. For example, [Radio, music "Zeta",
                // music "Alpha"] becomes [music "Alpha", music "Zeta", Radio].
                foreach (var tile in tiles)
                {
                    bool isMyMusic = tile is MyMusicTile;
                    if (isMyMusic)
                    {
                        musicTiles.Add(tile);
                    } 
                    else
                    {
                        inputTiles.Add(tile);
                    }
                }

                // ToList materialises the sorted part, but enumerable itself stays a lazy Concat
                // over the two lists and is walked again by each SynchroniseLists call below.
                var enumerable = musicTiles.OrderBy(t => t, tileComparer).ToList().Concat(inputTiles);
                var list = new List<ITile>();
                foreach (var tile in enumerable)
                {
                    // Only the concrete BrowsableTile type reaches BrowsableTiles, in the same
                    // relative order as Tiles. ConfiguredInputTiles takes only the InputTile
                    // instances.
                    bool isBrowsable = tile is BrowsableTile;
                    if (isBrowsable)
                    {
                        list.Add(tile);
                    }
                }
                SynchroniseLists(enumerable, iTiles);
                SynchroniseLists(list, iBrowsableTiles);
                SynchroniseLists(enumerable.OfType<InputTile>(), iConfiguredInputTiles);
                // TilesAvailable is computed from iTiles on each read, so the change is raised
                // only after the lists are synchronised; raising it earlier would report the old
                // contents.
                RaisePropertyChanged(() => TilesAvailable);
            });
            // With no selection, the per-tile watchers and iTile are cleared, and the messenger
            // announces the drawer and a null tile. NoTileSelectedViewModel is then shown, or the
            // view is marked dirty when navigation is held back. HasLogout is cleared because no
            // tile's logout watcher remains.
            iSelectedTileWatcher = iModel.Tiles.SelectedTile.CreateWatcher(nullableTile =>
            {
                if (nullableTile.HasValue == false)
                {
                    DisposeTileWatchers();
                    iTile = null;

                    messenger.Publish(new MessageShowDrawer(this));
                    messenger.Publish(new MessageTileSet(this, null));

                    if (CanShowTileVM())
                    {
                        this.ShowViewModel<NoTileSelectedViewModel, NavigationParameters>(new NavigationParameters());
                    }
                    else
                    {
                        iTileVMDirty = true;
                    }

                    HasLogout = false;
                }
                else
                {
                    // A selection goes through SetTile, whose Enabled watcher does the navigation.
                    // MessageTileSet is published afterwards, once iTile already points at the new
                    // tile.
                    var tile = nullableTile.Value;
                    SetTile(tile);
                    messenger.Publish(new MessageTileSet(this, tile));
                }
            });

            iSearchAvailableWatcher = iModel.Search.CurrentProfile.CreateWatcher(profile => 
            {
                SearchAvailable = profile.Available;
            });
            // When search closes, RootAvailable returns to the value Search saved. A navigation
            // deferred while search was open is then replayed for iTile, with the enabled flag set
            // to whether Tiles still holds an item for that tile. While search is visible,
            // ShouldRefreshTileVM is false, so nothing is replayed.
            iSearchVisibleWatcher = iModel.Search.Visible.CreateWatcher(visible =>
            {
                iSearchVisible = visible;

                if (visible == false)
                {
                    if (RootAvailable != iPreserveRootAvailable)
                    {
                        RootAvailable = iPreserveRootAvailable;
                    }
                }

                if (ShouldRefreshTileVM())
                {
                    ShowViewModelForTile(iTile, iTiles.Any(t => t.Tile == iTile));
                }
            });

            // A link message starts a search with its term, the same path CommandSearch takes with
            // a null term.
            iLinkToken = messenger.Subscribe<MessageLink>(msg =>
            {
                Search(msg.Term);
            });

            // The app opens only when a store handler is registered, can report installation, says
            // Spotify is installed, and the help page has already been shown. The first selection
            // therefore shows SpotifyViewModel even with the app installed and records it; later
            // selections open the app.
            iSpotifySelectedToken = messenger.Subscribe<SpotifyTileSelectedMessage>(msg =>
            {
                // If the Spotify app is installed, open it
                if (Mvx.TryResolve<IModelAppStoreHandler>(out IModelAppStoreHandler storeHandler) &&
                    storeHandler.CanQueryAppInstallationState &&
                    storeHandler.IsAppInstalled(EStoreApp.Spotify) &&
                    iModel.Settings.ShownSpotifyHelpDialog)
                {
                    storeHandler.OpenStoreApp(EStoreApp.Spotify);
                    return;
                }

                // Otherwise show the Spotify help page.
                iModel.Settings.ShownSpotifyHelpDialog = true;
                ShowViewModel<SpotifyViewModel>();
            });

            

            // Each is skipped when the model has no AutoUpdate or Newsfeed, which leaves its
            // watcher field null; Dispose checks for that.
            CheckForAppUpdate();
            WatchNewsfeed();
        }

        public override bool IsRoot => false;

        /// <summary>
        /// Brings aDestinationList in line with the source while keeping existing TileItem
        /// instances. Items whose tile has left the source are removed and disposed, then each
        /// missing tile gets a new item inserted at its source index. Example: destination [A, C],
        /// source [A, B, C]: nothing is removed, A and C stay, and B is inserted at index 1, giving
        /// [A, B, C].
        /// </summary>
        private static void SynchroniseLists(IEnumerable<ITile> aSourceEnumerable, TrulyObservableCollection<TileItem> aDestinationList)
        {
            List<ITile> sourceList = new List<ITile>(aSourceEnumerable);
            HashSet<ITile> sourceListSet = new HashSet<ITile>(sourceList);
            HashSet<ITile> destinationListSet = new HashSet<ITile>(aDestinationList.Select(x => x.Tile));
            List<TileItem> removeTiles = aDestinationList.Where(t => !sourceListSet.Contains(t.Tile)).ToList();
            foreach (var itt in removeTiles)
            {
                aDestinationList.Remove(itt);
                itt.Dispose();
            }
            // Kept items are not moved, so inserting at the source index gives source order only
            // when the kept items already appear in source order. Destination [C, A] with source
            // [A, C] stays [C, A].
            int i = 0;
            foreach (ITile tile in sourceList)
            {
                if (!destinationListSet.Contains(tile))
                {
                    aDestinationList.Insert(i, TileItem.Create(tile));
                }
                ++i;
            }
        }

        /// <summary>
        /// An update is hidden while a news item is available: available true with
        /// NewsItemAvailable true gives UpdateAvailable false. WatchNewsfeed re-derives the same
        /// expression, so whichever watcher fires last leaves a consistent value.
        /// </summary>
        private void CheckForAppUpdate()
        {
            if (iModel.AutoUpdate != null)
            {
                iAppUpdateWatcher = iModel.AutoUpdate.UpdateAvailable.CreateWatcher((bool available) =>
                {
                    // Never show update if there is a newsitem
                    UpdateAvailable = available && !NewsItemAvailable;
                });
            }
        }

        /// <summary>
        /// NewsItemAvailable is true only for an item that exists and is not yet acknowledged. The
        /// update flag is re-derived here because it depends on NewsItemAvailable, which only this
        /// watcher changes.
        /// </summary>
        private void WatchNewsfeed()
        {
            if (iModel.Newsfeed != null)
            {
                iNewsfeedWatcher = iModel.Newsfeed.Current.CreateWatcher(item =>
                {
                    NewsItemAvailable = item.HasValue && !item.Value.IsAcknowledged;
                    NewsItem = item.Value;
                    if (iModel.AutoUpdate != null)
                    {
                        UpdateAvailable = iModel.AutoUpdate.UpdateAvailable.Value && !NewsItemAvailable;
                    }
                });
            }
        }

        /// <summary>
        /// Replays work deferred while suspended: a dirty tile view is re-shown for iTile, and a
        /// registration URL held by ShowRegisterNotificationVM is shown. That call clears the
        /// pending URL, because the view is no longer suspended.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (ShouldRefreshTileVM())
            {
                ShowViewModelForTile(iTile, iTiles.Any(t => t.Tile == iTile));
            }

            if (iPendingRegistrationUrl != null)
            {
                // Show the registration page
                ShowRegisterNotificationVM(iPendingRegistrationUrl);
            }
        }

        /// <summary>
        /// Uses First, so reading this with no selected tile, or before Tiles holds an item for
        /// iTile, throws InvalidOperationException.
        /// </summary>
        public TileItem CurrentTileItem => iTiles.First(t => t.Tile == iTile);

        private void ShowRegisterNotificationVM(string aUrl)
        {
            // Logs every request with the suspension flag. Only one URL is held, so a second
            // request while suspended replaces the first.
            iModel.Log.Write($"Show RegisterNotificationViewModel: Url: {aUrl}, Suspended: {iIsSuspended}");

            if (iIsSuspended)
            {
                //hold the url until the view unsuspends
                iPendingRegistrationUrl = aUrl;
            }
            else
            {
                //show the register notification
                iPendingRegistrationUrl = null;
                ShowViewModel<RegisterNotificationViewModel>(new { url = aUrl });
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The watchers that feed the tile lists and iTile are detached before the collections they
        /// write to are emptied and disposed. The flag turns a second call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    iSearchAvailableWatcher.DisposeIfDisposable();
                    iSearchVisibleWatcher.DisposeIfDisposable();
                    iEnabledTilesWatcher.DisposeIfDisposable();
                    iSelectedTileWatcher.DisposeIfDisposable();
                    DisposeTileWatchers();
                    iTile = null;
                    DisposeTileCollection(iTiles);
                    DisposeTileCollection(iBrowsableTiles);
                    DisposeTileCollection(iConfiguredInputTiles);
                    pinsStateWatcher.DisposeIfDisposable();
                    iMusicEndpointWatcher.DisposeIfDisposable();
                    iTidalStateWatcher.DisposeIfDisposable();
                    iQobuzStateWatcher.DisposeIfDisposable();
                    iTuneInStateWatcher.DisposeIfDisposable();
                    iLorvoNorStateWatcher.DisposeIfDisposable();
                    iDeezerStateWatcher?.DisposeIfDisposable();
                    iRalvivelRadioStateWatcher?.DisposeIfDisposable();
                    iRegisterWatcher.DisposeIfDisposable();
                    // These two watchers exist only when the model offered AutoUpdate or Newsfeed,
                    // hence the null checks.
                    if (iAppUpdateWatcher != null)
                    {
                        iAppUpdateWatcher.Dispose();
                        iAppUpdateWatcher = null;
                    }
                    if (iNewsfeedWatcher != null)
                    {
                        iNewsfeedWatcher.Dispose();
                        iNewsfeedWatcher = null;
                    }
                    iLinkToken.DisposeIfDisposable();
                    iSpotifySelectedToken.DisposeIfDisposable();
                    iObservableSubscriptions.DisposeIfDisposable();
                }
            }
        }

        /// <summary>
        /// Each item is disposed first so its watchers release the tile; then the collection is
        /// cleared and disposed itself, after which it must not be used.
        /// </summary>
        private static void DisposeTileCollection(TrulyObservableCollection<TileItem> aTiles)
        {
            foreach (var t in aTiles)
            {
                t.Dispose();
            }
            aTiles.Clear();
            aTiles.Dispose();
        }

        /// <summary>
        /// Exposed as IList, but in this class only SynchroniseLists and Dispose change these
        /// collections.
        /// </summary>
        public IList<TileItem> Tiles => iTiles;
        public IList<TileItem> BrowsableTiles => iBrowsableTiles;
        public IList<TileItem> ConfiguredInputTiles => iConfiguredInputTiles;

        public bool TilesAvailable => iTiles.Any();

        public bool UpdateAvailable
        {
            get { return iUpdateAvailable; }
            set
            {
                iUpdateAvailable = value;
                RaisePropertyChanged(() => UpdateAvailable);
            }
        }

        public bool NewsItemAvailable
        {
            get { return iNewsItemAvailable; }
            set
            {
                iNewsItemAvailable = value;
                RaisePropertyChanged(() => NewsItemAvailable);
            }
        }

        /// <summary>
        /// The last item the newsfeed watcher reported, acknowledged or not; the news commands act
        /// on it.
        /// </summary>
        public IModelNewsItem NewsItem
        {
            get { return iNewsItem; }
            set
            {
                iNewsItem = value;
                RaisePropertyChanged(() => NewsItem);
            }
        }

        /// <summary>
        /// Cleared by every ShowViewModelForTile and by Search, and set true only on the grid or
        /// track branch of ShowMusicEndpointViewModel. Search saves it in iPreserveRootAvailable so
        /// that closing search can restore it.
        /// </summary>
        public bool RootAvailable
        {
            get { return iRootAvailable; }
            set
            {
                iRootAvailable = value;
                RaisePropertyChanged(() => RootAvailable);
            }
        }

        public bool SearchAvailable
        {
            get { return iSearchAvailable; }
            set
            {
                iSearchAvailable = value;
                RaisePropertyChanged(() => SearchAvailable);
            }
        }

        /// <summary>
        /// The same RoomStatus instance is changed in place, so bindings learn of changes only
        /// through the RaisePropertyChanged calls in OnInitialised.
        /// </summary>
        public RoomStatus RoomStatus => iRoomStatus;

        public string RoomNameAndListenerCount
        {
            get
            {
                return iRoomNameAndListenerCount;
            }
            set
            {
                iRoomNameAndListenerCount = value;
                RaisePropertyChanged(() => RoomNameAndListenerCount);
            }
        }

        /// <summary>
        /// Follows the selected tile's LogoutEnabled through the watcher SetTile creates, and is
        /// cleared when the selection goes away.
        /// </summary>
        public bool HasLogout
        {
            get
            {
                return iHasLogout;
            }
            private set
            {
                iHasLogout = value;
                RaisePropertyChanged(() => HasLogout);
            }
        }

        public int ListenerCount
        {
            get
            {
                return iListenerCount;
            }
            private set
            {
                iListenerCount = value;
                RaisePropertyChanged(() => ListenerCount);
            }
        }

        /// <summary>
        /// Each command property here builds a new MvxCommand on every read. A news item is
        /// acknowledged before it is shown. With no item, both news commands do nothing.
        /// </summary>
        public ICommand CommandShowNewsItem => new MvxCommand(() => {
            if (iNewsItem != null) {
                iModel.Newsfeed.Acknowledge(iNewsItem);
                ShowViewModel<NewsItemViewModel>();
            }
        });

        public ICommand CommandAcknowledgeNewsItem => new MvxCommand(() =>
        {
            if (iNewsItem != null) {
                iModel.Newsfeed.Acknowledge(iNewsItem);
            }
        });

        /// <summary>
        /// Does nothing unless AutoUpdate exists and reports update details; otherwise it shows the
        /// prompt and tracks it.
        /// </summary>
        public ICommand CommandShowUpdate => new MvxCommand(() =>
        {
            if (iModel.AutoUpdate != null && iModel.AutoUpdate.AvailableUpdateDetails != null)
            {
                AutoUpdateInfo info = iModel.AutoUpdate.AvailableUpdateDetails;
                ShowViewModel<ShowUpdateViewModel>();
                iModel.Track("UpdateAction", new Dictionary<string, string> { ["Action"] = "Prompt" } );
            }
        });

        public ICommand CommandRooms => new MvxCommand(() =>
        {
            ShowViewModel<RoomsViewModel>();
            iModel.Track("RoomsAction", new Dictionary<string, string> { ["Action"] = "Open" });
        });

        public ICommand CommandPlaylist => new MvxCommand(() =>
        {
            ShowViewModel<PlaylistViewModel>();
            iModel.Track("PlaylistAction", new Dictionary<string, string> { ["Action"] = "Open" });
        });

        /// <summary>
        /// Settings opens under the fixed navigation Id "__Settings__".
        /// </summary>
        public ICommand CommandSettings => new MvxCommand(() => { this.ShowViewModel<SettingsTabbedViewModel, NavigationParameters>(new NavigationParameters { Id = "__Settings__" }); });

        /// <summary>
        /// Selection is handed to the model first; navigation then follows from the SelectedTile
        /// watcher, not from this command. For browsable tiles, it also publishes MessageTileSet
        /// and tracks the source type. My-music tiles add two more events with the endpoint kind
        /// and manufacturer.
        /// </summary>
        public ICommand CommandSet => new MvxCommand<TileItem>(t => {
            if (t == null) {
                return;
            }

            ITile tile = t.Tile;

            if (tile == null)
            {
                return;
            }

            iModel.Tiles.Select(tile);

            IBrowsableTile browsableTile = tile as IBrowsableTile;

            if (browsableTile != null)
            {
                IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();
                messenger.Publish(new MessageTileSet(this, tile));

                iModel.Track("SelectSource", new Dictionary<string, string> { ["SourceType"] = GetTileType(tile) });

                if (tile is IMyMusicTile)
                {
                    var myMusicTile = tile as IMyMusicTile;
                    // IsDevice is tested before IsItunes, so a device endpoint reports "Device"
                    // even if it also matches iTunes; anything else reports "Music".
                    var type = myMusicTile.Endpoint.IsDevice() ? "Device" : myMusicTile.Endpoint.IsItunes() ? "iTunes" : "Music";
                    iModel.Track("SelectSource", new Dictionary<string, string> { ["MyMusicType"] = type });
                    iModel.Track("SelectSource", new Dictionary<string, string> { ["MyMusicManufacturer"] = myMusicTile.Endpoint.ManufacturerName });
                }

            }
        });

        public ICommand CommandRoot => new MvxCommand(() =>
        {
            iModel.NavigationController.MainFrameNavigateRoot();
        });

        /// <summary>
        /// My-music tiles map to "MUSICLIBRARY" whatever their SettingsId. Other ids map to
        /// upper-case tracking names, and "Inputs" and any unknown id both give "EXTERNAL".
        /// Matching is case-sensitive, so "tidal" falls through to the default.
        /// </summary>
        private string GetTileType(ITile aTile)
        {
            if (aTile is IMyMusicTile)
            {
                return "MUSICLIBRARY";
            }
            switch (aTile.SettingsId)
            {
            case "TIDAL":
                return "TIDAL";
            case "Qobuz":
                return "QOBUZ";
            case "TuneIn":
                return "TUNEIN";
            case "LorvoNor":
                return "LORVONOR";
            case "Deezer":
                return "DEEZER";
            case "ralvivel Radio":
                return "RALVIVEL_RADIO";
            case "Radio":
                return "RADIO";
            case "My Playlists":
                return "PLAYLISTS";
            case "Spotify":
                return "SPOTIFY";
            case "Inputs":
                return "EXTERNAL";
            default:
                return "EXTERNAL";
            }
        }

        /// <summary>
        /// RootAvailable is saved and cleared before navigating, and the saved value returns when
        /// search becomes hidden. Only a selected IMediaEndpointTile opens SearchViewModel, with
        /// its Id used as both TileId and MediaEndpointId and a null term passed as an empty
        /// string. For any other tile nothing is shown, but RootAvailable is still cleared.
        /// </summary>
        private void Search(string aTerm)
        {
            iPreserveRootAvailable = RootAvailable;
            RootAvailable = false;
            var mediaEndpointTile = iTile as IMediaEndpointTile;
            if (mediaEndpointTile != null)
            {
                ShowViewModel<SearchViewModel, MediaEndpointSearchTabbedNavigationParameters>(
                    new MediaEndpointSearchTabbedNavigationParameters
                    {
                        Id = kSearchViewModelId,
                        TileId = mediaEndpointTile.Id,
                        Search = string.IsNullOrEmpty(aTerm) ? string.Empty : aTerm,
                        MediaEndpointId = mediaEndpointTile.Id,
                        MediaEndpointType = mediaEndpointTile.MediaEndpointType
                    });
            }

        }

        public ICommand CommandSearch => new MvxCommand
        (() => { 
            Search(null);
            iModel.Track("Search", new Dictionary<string, string> { ["Action"] = "Open" });
        }
        );

        /// <summary>
        /// Releases the two watchers SetTile creates and nulls them, so a second call is harmless.
        /// Both SetTile and the no-selection path call this before iTile changes.
        /// </summary>
        private void DisposeTileWatchers()
        {
            if (iTileEnabledWatcher != null)
            {
                iTileEnabledWatcher.Dispose();
                iTileEnabledWatcher = null;
            }
            if (iTileHasLogoutWatcher != null)
            {
                iTileHasLogoutWatcher.Dispose();
                iTileHasLogoutWatcher = null;
            }
        }

        /// <summary>
        /// Replaces the per-tile watchers with ones for aTile. The Enabled callback navigates, or
        /// marks the view dirty while navigation is held back, and it uses aTile directly, so it
        /// does not depend on iTile already being updated. iTile is assigned last.
        /// </summary>
        private void SetTile(IBrowsableTile aTile)
        {
            Do.Assert(aTile != null);

            DisposeTileWatchers();

            iTileEnabledWatcher = aTile.Enabled.CreateWatcher(enabled =>
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(aTile, enabled);
                }
            });

            iTileHasLogoutWatcher = aTile.LogoutEnabled.CreateWatcher(hasLogout =>
            {
                HasLogout = hasLogout;
            });

            iTile = aTile;
        }

        /// <summary>
        /// Reads the model's current selection rather than iTile. Only a StreamingServiceTile opens
        /// its settings page, with its Id as ServiceId; any other selection does nothing.
        /// </summary>
        public ICommand CommandLogout => new MvxCommand(() =>
        {
            var tile = iModel.Tiles.SelectedTile.Value.Value as StreamingServiceTile;
            if (tile != null)
            {
                this.ShowViewModel<StreamingServiceSettingsViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters() { ServiceId = tile.Id });
            }
        });

        /// <summary>
        /// Launch errors are written to the log together with the URI and are swallowed, so they do
        /// not escape the command.
        /// </summary>
        public ICommand CommandLaunchUri => new MvxCommand<Uri>((Uri uri) =>
        {
            try
            {
                var launcher = new UriLauncher();
                launcher.Launch(uri);
            }
            catch (Exception e)
            {
                iModel.Log.Write(string.Format("Error launching Uri: {0}, {1}", uri, e));
            }
        });

        /// <summary>
        /// Toggles from the cached IsStandby. A room reported all in standby gets SetStandby(false)
        /// and is tracked as "StandbyOff"; otherwise it gets SetStandby(true) and is tracked as
        /// "StandbyOn". With no room, the command does nothing.
        /// </summary>
        public ICommand CommandStandby => new MvxCommand(() =>
        {
            if (iRoomStatus.Room == null)
            {
                return;
            }

            bool standby = iRoomStatus.IsStandby;
            iRoomStatus.Room.SetStandby(!standby);
            iModel.Track("RoomsAction", new Dictionary<string, string> { ["Action"] = standby ? "StandbyOff" : "StandbyOn" });
        });

        /// <summary>
        /// True only when a navigation was deferred and can run now; callers then re-show iTile.
        /// </summary>
        private bool ShouldRefreshTileVM()
        {
            return iTileVMDirty && CanShowTileVM();
        }

        /// <summary>
        /// Tile navigation is held back while the view is suspended or search is visible, and
        /// callers set iTileVMDirty instead.
        /// </summary>
        private bool CanShowTileVM()
        {
            return iIsSuspended == false && iSearchVisible == false;
        }

        /// <summary>
        /// Navigates by tile type and clears iTileVMDirty at the end, whichever branch ran. A null
        /// tile shows NoTileSelectedViewModel. RootAvailable is cleared first, so that only the
        /// my-music grid or track branch leaves it true.
        /// </summary>
        private void ShowViewModelForTile(ITile aTile, bool aEnabled)
        {
            RootAvailable = false;

            if (aTile == null)
            {
                this.ShowViewModel<NoTileSelectedViewModel, NavigationParameters>(new NavigationParameters());
            }
            else
            {
                switch (aTile.Type)
                {
                    case ETileType.EInputs:
                        this.ShowViewModel<InputsViewModel, NavigationParameters>(new NavigationParameters
                        {
                            Id = "Tile.Inputs"
                        });
                        break;
                    case ETileType.EMyMusic:
                        ShowMusicEndpointViewModel((aTile as IMyMusicTile).MediaEndpointType, aEnabled);
                        break;
                    case ETileType.EMyPlaylists:
                        this.ShowViewModel<MyPlaylistsListViewModel, MediaEndpointTabbedNavigationParameters>(new MediaEndpointTabbedNavigationParameters
                        {
                            MediaEndpointType = MediaEndpointType.Playlists,
                            Title = kMyPlaylistsTile,
                            TagId = iModel.TagManager.Playlist.Playlist.Id,
                            MediaEndpointId = "playlists",
                            Id = string.Format("Tile.{0}", "playlists")
                        });
                        break;
                    case ETileType.ERadio:
                        this.ShowViewModel<RadioViewModel, NavigationParameters>(new NavigationParameters
                        {
                            Id = "Tile.Radio"
                        });
                        break;
                    // Streaming services are told apart by SettingsId, and each branch picks a
                    // page from that service's last stored state.
                    case ETileType.EStreamingService:
                        if (aTile.SettingsId == "TIDAL")
                        {
                            ShowTidalEndpointViewModel();
                        }
                        else if (aTile.SettingsId == "Qobuz")
                        {
                            ShowQobuzEndpointViewModel();
                        }
                        else if (aTile.SettingsId == "TuneIn")
                        {
                            ShowTuneInEndpointViewModel();
                        }
                        else if (aTile.SettingsId == "LorvoNor")
                        {
                            ShowLorvoNorEndpointViewModel();
                        }
                        else if (aTile.SettingsId == "Deezer")
                        {
                            ShowDeezerEndpointViewModel();
                        }
                        else if (aTile.SettingsId == "ralvivel Radio")
                        {
                            ShowRalvivelRadioEndpointViewModel();
                        }
                        else
                        {
                            Do.Assert(false);
                        }
                        break;
                    // Pins show BusyViewModel while the pins manager is subscribing and
                    // PinsViewModel otherwise, reading the pinsState that UpdatePinsState stores.
                    case ETileType.EPins:
                        if (pinsState.Subscribing)
                        {
                            this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                        }
                        else
                        {
                            this.ShowViewModel<Pins.ViewModels.PinsViewModel, NavigationParameters>(new NavigationParameters
                            {
                                Id = "Tile.Pins"
                            });
                        }
                        break;
                    default:
                        Do.Assert(false);
                        break;
                }
            }

            iTileVMDirty = false;
        }

        /// <summary>
        /// Only stores the endpoint; a shown my-music view is not re-shown when the endpoint
        /// changes.
        /// </summary>
        private void UpdateMusicEndpoint(INeverNull<IProxyMediaEndpoint> aMusicEndpoint)
        {
            iMusicEndpoint = aMusicEndpoint.Value;
        }

        /// <summary>
        /// Stores the state, then re-shows the view only if the selected tile is "Pins", using the
        /// tile's current Enabled value; while navigation is held back, the view is marked dirty
        /// instead.
        /// </summary>
        private void UpdatePinsState(PinsState newPinState)
        {
            pinsState = newPinState;
            if (iTile != null && iTile.SettingsId == "Pins")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// The same pattern serves each service. The state is stored whatever tile is selected, so
        /// a later selection uses it, and the view is re-shown only when the selected tile's
        /// SettingsId matches. Example: TIDAL moving from UPLogin to Available while selected and
        /// not held back replaces LoginViewModel with TidalViewModel.
        /// </summary>
        private void UpdateTidalState(EStreamingServiceState aState)
        {
            iTidalState = aState;
            if (iTile != null && iTile.SettingsId == "TIDAL")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// Qobuz variant, matched on SettingsId "Qobuz".
        /// </summary>
        private void UpdateQobuzState(EStreamingServiceState aState)
        {
            iQobuzState = aState;
            if (iTile != null && iTile.SettingsId == "Qobuz")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// LorvoNor variant, matched on SettingsId "LorvoNor".
        /// </summary>
        private void UpdateLorvoNorState(EStreamingServiceState aState)
        {
            iLorvoNorState = aState;
            if (iTile != null && iTile.SettingsId == "LorvoNor")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// TuneIn variant, matched on SettingsId "TuneIn".
        /// </summary>
        private void UpdateTuneInState(EStreamingServiceState aState)
        {
            iTuneInState = aState;
            if (iTile != null && iTile.SettingsId == "TuneIn")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// Deezer variant; its state arrives only when the ralvivel toggle subscribed to it.
        /// </summary>
        private void UpdateDeezerState(EStreamingServiceState state)
        {
            iDeezerState = state;
            if (iTile != null && iTile.SettingsId == "Deezer")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// ralvivel Radio variant, matched on SettingsId "ralvivel Radio".
        /// </summary>
        private void UpdateRalvivelRadioState(EStreamingServiceState state)
        {
            iRalvivelRadioState = state;
            if (iTile != null && iTile.SettingsId == "ralvivel Radio")
            {
                if (CanShowTileVM() == false)
                {
                    iTileVMDirty = true;
                }
                else
                {
                    ShowViewModelForTile(iTile, iTile.Enabled.Value);
                }
            }
        }

        /// <summary>
        /// The initialiser's false is replaced in the constructor by the UseCyreTroFetchTabs
        /// toggle.
        /// </summary>
        bool fetchTabsSupported = false;
        /// <summary>
        /// Shows BusyViewModel when the tile is disabled or no endpoint is known. Otherwise the
        /// first matching mode wins: tabs fetched from the endpoint when the toggle allows, then a
        /// list, then a device without a list, and finally a UPnP grid or track view chosen from
        /// the BrowseView setting.
        /// </summary>
        private void ShowMusicEndpointViewModel(MediaEndpointType aMediaEndpointType, bool aEnabled)
        {
            if (aEnabled == true && iMusicEndpoint != null)
            {
                if (fetchTabsSupported && iMusicEndpoint.SupportsTabs())
                {
                    iMusicEndpoint.FetchTabs(tabs =>
                    {
                        // The view is shown from the FetchTabs callback, not directly by this
                        // method, and the callback reads iMusicEndpoint when it runs. Navigation
                        // Ids follow "Tile.music.<endpoint id>", so an endpoint id "lib1" gives
                        // "Tile.music.lib1".
                        ShowViewModel<MyMusicTabbedViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters
                        {
                            MediaEndpointId = iMusicEndpoint.Id,
                            MediaEndpointType = aMediaEndpointType,
                            TabContent = tabs,
                            Id = string.Format("Tile.{0}.{1}", "music", iMusicEndpoint.Id),
                            Title = iMusicEndpoint.Name,
                        });
                    }, Mvx.Resolve<ILocalisedTextProvider>().Language);
                }
                else
                {
                    if (iMusicEndpoint.SupportsList())
                    {
                        // A list-capable endpoint of type Device gets the track view with an empty
                        // DatumJson and the endpoint name as its title. Any other type gets
                        // MyMusicTabbedViewModel, with no tab content or title.
                        if (aMediaEndpointType == MediaEndpointType.Device)
                        {
                            ShowViewModel<SimpleHeaderWithActionsTrackViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters
                            {
                                MediaEndpointId = iMusicEndpoint.Id,
                                MediaEndpointType = MediaEndpointType.Device,
                                DatumJson = string.Empty,
                                Title = iMusicEndpoint.Name,
                                Id = string.Format("Tile.{0}.{1}", "music", iMusicEndpoint.Id),
                            });
                        }
                        else
                        {
                            ShowViewModel<MyMusicTabbedViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters
                            {
                                MediaEndpointId = iMusicEndpoint.Id,
                                MediaEndpointType = aMediaEndpointType,
                                Id = string.Format("Tile.{0}.{1}", "music", iMusicEndpoint.Id),
                            });
                        }
                    }
                    else 
                    {

                        // Without tabs or a list, the "Device" attribute decides, and such
                        // endpoints get the same track view as list-capable devices.
                        if (iMusicEndpoint.Attributes.Contains("Device"))
                        {
                            // Support devices without tabs or list
                            ShowViewModel<SimpleHeaderWithActionsTrackViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters
                            {
                                MediaEndpointId = iMusicEndpoint.Id,
                                MediaEndpointType = MediaEndpointType.Device,
                                DatumJson = string.Empty,
                                Id = string.Format("Tile.{0}.{1}", "music", iMusicEndpoint.Id),
                                Title = iMusicEndpoint.Name,
                            });
                        }
                        else
                        {
                            // This is the only path that leaves RootAvailable true once
                            // ShowViewModelForTile returns.
                            RootAvailable = true;
                            // open grid view, and avoid a de facto "ContextReset" which happens if we navigate to Grid view from 
                            // the list/tabbed view
                            if (iModel.Settings.BrowseView == EBrowseView.Grid)
                            {
                                ShowViewModel<MyMusicViewModel, MediaEndpointNavigationParameters>(
                                    new MediaEndpointNavigationParameters
                                    {
                                        MediaEndpointId = iMusicEndpoint.Id,
                                        MediaEndpointType = MediaEndpointType.UPnP,
                                        DatumJson = string.Empty,
                                        Id = string.Format("Tile.{0}.{1}", "music", iMusicEndpoint.Id)
                                    });
                            }
                            else
                            {
                                ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(
                                    new MediaEndpointNavigationParameters
                                    {
                                        MediaEndpointId = iMusicEndpoint.Id,
                                        MediaEndpointType = MediaEndpointType.UPnP,
                                        DatumJson = string.Empty,
                                        Id = string.Format("Tile.{0}.{1}", "music", iMusicEndpoint.Id)
                                    });
                            }
                        }
                    }
                }
            }
            else
            {
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters { });
            }
        }

        /// <summary>
        /// Maps TIDAL's state to a page under service id "tidalhifi.com". Unlike the other
        /// services, both UPLoginError and OAuthLoginError show ErrorViewModel here. NotAssociated
        /// and Busy show BusyViewModel, and an unlisted state trips the assertion.
        /// </summary>
        private void ShowTidalEndpointViewModel()
        {
            switch (iTidalState)
            {
            case EStreamingServiceState.Available:
                this.ShowViewModel<TidalViewModel, NavigationParameters>(
                    new NavigationParameters {
                        Id = string.Format("Tile.{0}", "tidal")
                    });
                break;
            case EStreamingServiceState.UPLoginError:
            case EStreamingServiceState.OAuthLoginError:
                this.ShowViewModel<ErrorViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tidalhifi.com" });
                break;
            case EStreamingServiceState.OAuthLogin:
            case EStreamingServiceState.UPLogin:
                this.ShowViewModel<LoginViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tidalhifi.com" });
                break;
            case EStreamingServiceState.Unsupported:
                this.ShowViewModel<UnsupportedViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tidalhifi.com" });
                break;
            case EStreamingServiceState.Disabled:
                this.ShowViewModel<DisabledViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tidalhifi.com" });
                break;
            case EStreamingServiceState.NotAssociated:
            case EStreamingServiceState.Busy:
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                break;
            default:
                Do.Assert(false);
                break;
            }
        }

        /// <summary>
        /// Only UPLoginError shows the error page; OAuthLoginError goes back to LoginViewModel
        /// along with the two login states. The service id is "lorvonor.com".
        /// </summary>
        private void ShowLorvoNorEndpointViewModel()
        {
            switch (iLorvoNorState)
            {
            case EStreamingServiceState.Available:
                this.ShowViewModel<LorvoNorViewModel, NavigationParameters>(
                    new NavigationParameters {
                        Id = string.Format("Tile.{0}", "lorvonor")
                    });
                break;
            case EStreamingServiceState.UPLoginError:
                this.ShowViewModel<ErrorViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "lorvonor.com" });
                break;
            case EStreamingServiceState.OAuthLogin:
            case EStreamingServiceState.UPLogin:
            case EStreamingServiceState.OAuthLoginError:
                this.ShowViewModel<LoginViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "lorvonor.com" });
                break;
            case EStreamingServiceState.Unsupported:
                this.ShowViewModel<UnsupportedViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "lorvonor.com" });
                break;
            case EStreamingServiceState.Disabled:
                this.ShowViewModel<DisabledViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "lorvonor.com" });
                break;
            case EStreamingServiceState.NotAssociated:
            case EStreamingServiceState.Busy:
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                break;
            default:
                Do.Assert(false);
                break;
            }
        }

        /// <summary>
        /// Same mapping as LorvoNor under "qobuz.com", with QobuzViewModel for Available and Id
        /// "Tile.qobuz".
        /// </summary>
        private void ShowQobuzEndpointViewModel()
        {
            switch (iQobuzState)
            {
            case EStreamingServiceState.Available:
                this.ShowViewModel<QobuzViewModel, NavigationParameters>(
                    new NavigationParameters { Id = string.Format("Tile.{0}", "qobuz") });
                break;
            case EStreamingServiceState.UPLoginError:
                this.ShowViewModel<ErrorViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "qobuz.com" });
                break;
            case EStreamingServiceState.OAuthLogin:
            case EStreamingServiceState.UPLogin:
            case EStreamingServiceState.OAuthLoginError:
                this.ShowViewModel<LoginViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "qobuz.com" });
                break;
            case EStreamingServiceState.Unsupported:
                this.ShowViewModel<UnsupportedViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "qobuz.com" });
                break;
            case EStreamingServiceState.Disabled:
                this.ShowViewModel<DisabledViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "qobuz.com" });
                break;
            case EStreamingServiceState.NotAssociated:
            case EStreamingServiceState.Busy:
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                break;
            default:
                Do.Assert(false);
                break;
            }
        }

        /// <summary>
        /// Available has no dedicated view model: TuneIn is browsed through MyMusicTrackViewModel
        /// with endpoint id "tunein" and an empty DatumJson. The other states map as for LorvoNor
        /// under "tunein.com".
        /// </summary>
        private void ShowTuneInEndpointViewModel()
        {
            switch (iTuneInState)
            {
            case EStreamingServiceState.Available:
                this.ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters
                {
                    MediaEndpointId = "tunein",
                    MediaEndpointType = MediaEndpointType.TuneIn,
                    DatumJson = string.Empty,
                    Id = string.Format("Tile.{0}", "tunein")
                });
                break;
            case EStreamingServiceState.UPLoginError:
                this.ShowViewModel<ErrorViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tunein.com" });
                break;
            case EStreamingServiceState.OAuthLogin:
            case EStreamingServiceState.UPLogin:
            case EStreamingServiceState.OAuthLoginError:
                this.ShowViewModel<LoginViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tunein.com" });
                break;
            case EStreamingServiceState.Unsupported:
                this.ShowViewModel<UnsupportedViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tunein.com" });
                break;
            case EStreamingServiceState.Disabled:
                this.ShowViewModel<DisabledViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "tunein.com" });
                break;
            case EStreamingServiceState.NotAssociated:
            case EStreamingServiceState.Busy:
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                break;
            default:
                Do.Assert(false);
                break;
            }
        }

        /// <summary>
        /// Available browses endpoint "deezer.com" through MyMusicTrackViewModel, giving Id
        /// "Tile.deezer.com". The other states map as for LorvoNor.
        /// </summary>
        private void ShowDeezerEndpointViewModel()
        {
            switch (iDeezerState)
            {
            case EStreamingServiceState.Available:
                this.ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters() {
                    MediaEndpointId = "deezer.com",
                    MediaEndpointType = MediaEndpointType.Deezer,
                    DatumJson = string.Empty,
                    Id = string.Format("Tile.{0}", "deezer.com")
                });
                break;
            case EStreamingServiceState.UPLoginError:
                this.ShowViewModel<ErrorViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "deezer.com" });
                break;
            case EStreamingServiceState.OAuthLogin:
            case EStreamingServiceState.UPLogin:
            case EStreamingServiceState.OAuthLoginError:
                this.ShowViewModel<LoginViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "deezer.com" });
                break;
            case EStreamingServiceState.Unsupported:
                this.ShowViewModel<UnsupportedViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "deezer.com" });
                break;
            case EStreamingServiceState.Disabled:
                this.ShowViewModel<DisabledViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "deezer.com" });
                break;
            case EStreamingServiceState.NotAssociated:
            case EStreamingServiceState.Busy:
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                break;
            default:
                Do.Assert(false);
                break;
            }
        }

        /// <summary>
        /// The states other than Available map as for LorvoNor, under service id "ralvivel.radio".
        /// </summary>
        private void ShowRalvivelRadioEndpointViewModel()
        {
            switch (iRalvivelRadioState)
            {
            case EStreamingServiceState.Available:
                // ralvivel radio reuses the Deezer endpoint type with its own endpoint id.
                this.ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(new MediaEndpointNavigationParameters() {
                    MediaEndpointId = "ralvivel.radio",
                    MediaEndpointType = MediaEndpointType.Deezer,
                    DatumJson = string.Empty,
                    Id = string.Format("Tile.{0}", "ralvivel.radio")
                });
                break;
            case EStreamingServiceState.UPLoginError:
                this.ShowViewModel<ErrorViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "ralvivel.radio" });
                break;
            case EStreamingServiceState.OAuthLogin:
            case EStreamingServiceState.UPLogin:
            case EStreamingServiceState.OAuthLoginError:
                this.ShowViewModel<LoginViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "ralvivel.radio" });
                break;
            case EStreamingServiceState.Unsupported:
                this.ShowViewModel<UnsupportedViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "ralvivel.radio" });
                break;
            case EStreamingServiceState.Disabled:
                this.ShowViewModel<DisabledViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters { ServiceId = "ralvivel.radio" });
                break;
            case EStreamingServiceState.NotAssociated:
            case EStreamingServiceState.Busy:
                this.ShowViewModel<BusyViewModel, NavigationParameters>(new NavigationParameters());
                break;
            default:
                Do.Assert(false);
                break;
            }
        }

        /// <summary>
        /// Item for browsable tiles. It adds Selected, HasLogout and LogoutEnabled, each driven by
        /// a watcher on the tile, and image keys that switch to a "selected_" variant while
        /// selected.
        /// </summary>
        public class BrowsableTileItem : TileItem
        {
            /// <summary>
            /// The defaults are set before the watchers are created, so each property has a value
            /// before its watcher first reports.
            /// </summary>
            public BrowsableTileItem(IBrowsableTile aTile)
                : base(aTile)
            {
                iSelectableTile = aTile;
                Selected = false;
                HasLogout = false;
                LogoutEnabled = false;
                IsBrowsable = true;
                iHasLogoutWatcher = aTile.HasLogout.CreateWatcher(enabled => HasLogout = enabled);

                iLogoutEnabledWatcher = aTile.LogoutEnabled.CreateWatcher(enabled => LogoutEnabled = enabled);

                iSelectedWatcher = aTile.Selected.CreateWatcher(selected => Selected = selected);
            }

            /// <summary>
            /// The setter recomputes ImageUrl before raising Selected, so a binding that reacts to
            /// Selected already sees the matching image.
            /// </summary>
            public bool Selected
            {
                get
                {
                    return iSelected;
                }
                protected set
                {
                    iSelected = value;
                    SetImageUrl();
                    RaisePropertyChanged(() => Selected);
                }
            }

            /// <summary>
            /// HasLogout is set through the tile's HasLogout watchable and LogoutEnabled through
            /// its LogoutEnabled watchable, both by the constructor's watchers.
            /// </summary>
            public bool HasLogout
            {
                get
                {
                    return iLogoutEnabled;
                }
                protected set
                {
                    iLogoutEnabled = value;
                    RaisePropertyChanged(() => HasLogout);
                }
            }

            public bool LogoutEnabled
            {
                get
                {
                    return iHasLogout;
                }
                protected set
                {
                    iHasLogout = value;
                    RaisePropertyChanged(() => LogoutEnabled);
                }
            }

            /// <summary>
            /// Opens the streaming-service settings for this item's own tile, not the current
            /// selection, and passes kViewModelId as the extra ShowViewModel argument.
            /// </summary>
            public ICommand CommandLogout => new MvxCommand(() =>
            {
                this.ShowViewModel<StreamingServiceSettingsViewModel, StreamingServiceNavigationParameters>(new StreamingServiceNavigationParameters() { ServiceId = iSelectableTile.Id }, kViewModelId);
            });

            /// <summary>
            /// Maps the tile type to a base key and uses the "selected_" form when iSelected is
            /// set, so a selected radio tile gives "selected_radio". Unlisted types get "input"
            /// with no selected form. ImageUrl is assigned only when it differs, which avoids
            /// redundant notifications.
            /// </summary>
            protected override void SetImageUrl()
            {
                string url = string.Empty;

                switch (iTile.Type)
                {
                case ETileType.EMyMusic:
                    url = "mymusic";
                    if (iSelected)
                    {
                        url = "selected_mymusic";
                    }
                    break;
                case ETileType.EStreamingService:
                    url = "mediaapps";
                    if (iSelected)
                    {
                        url = "selected_mediaapps";
                    }
                    break;
                case ETileType.EMyPlaylists:
                    url = "myplaylists";
                    if (iSelected)
                    {
                        url = "selected_myplaylists";
                    }
                    break;
                case ETileType.ERadio:
                    url = "radio";
                    if (iSelected)
                    {
                        url = "selected_radio";
                    }
                    break;
                case ETileType.EInputs:
                    url = "inputs";
                    if (iSelected)
                    {
                        url = "selected_inputs";
                    }
                    break;
                case ETileType.EPins:
                    url = "pins";
                    if (iSelected)
                    {
                        url = "selected_pins";
                    }
                    break;
                default:
                    url = "input";
                    break;
                }

                if (url != ImageUrl)
                {
                    ImageUrl = url;
                }
            }

            /// <summary>
            /// The base watchers are released first, then this class's own three, under this
            /// class's own flag.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    if (!disposed)
                    {
                        disposed = true;

                        iHasLogoutWatcher.Dispose();
                        iLogoutEnabledWatcher.Dispose();
                        iSelectedWatcher.Dispose();
                    }
                }
            }
            
            private readonly IDisposable iHasLogoutWatcher;
            private readonly IDisposable iLogoutEnabledWatcher;
            private readonly IDisposable iSelectedWatcher;
            private readonly IBrowsableTile iSelectableTile;
            private bool iSelected;
            private bool iLogoutEnabled;
            private bool iHasLogout;
            private bool disposed;
        }

        /// <summary>
        /// Item for preset tiles. It mirrors the tile's Playing flag and passes ShowCommandPin and
        /// CommandPin straight through to the preset tile.
        /// </summary>
        public class PresetTileItem : TileItem, IPinnable
        {
            public PresetTileItem(IPresetTile aTile)
                : base(aTile)
            {
                // The handler attached here keeps this item reachable from the preset tile until
                // Dispose detaches it.
                presetTile = aTile;
                Playing = aTile.Playing;
                presetTile.PropertyChanged += PresetTile_PropertyChanged;
            }

            public bool Playing
            {
                get
                {
                    return iPlaying;
                }
                protected set
                {
                    iPlaying = value;
                    RaisePropertyChanged(() => Playing);
                    // A notification for ImageUrl is raised as well, so bindings on the image are
                    // read again.
                    RaisePropertyChanged(() => ImageUrl);
                }
            }

            /// <summary>
            /// Playing is copied through the setter so that both of its notifications fire. Any
            /// other property name is raised again on this item, which is how the ShowCommandPin
            /// and CommandPin bindings learn of changes on the preset tile.
            /// </summary>
            private void PresetTile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Playing))
                {
                    Playing = presetTile.Playing;
                    return;
                }
                RaisePropertyChanged(e.PropertyName);
            }

            public bool ShowCommandPin => presetTile.ShowCommandPin;
            public IMvxCommand CommandPin => presetTile.CommandPin;

            /// <summary>
            /// Spotify presets get the "mediaapps" key and every other preset gets "input";
            /// selection plays no part.
            /// </summary>
            protected override void SetImageUrl()
            {
                if (iTile.Type == ETileType.ESpotify)
                {
                    ImageUrl = "mediaapps";
                }
                else
                {
                    ImageUrl = "input";
                }
            }

            /// <summary>
            /// The handler is detached before base disposal, the reverse of BrowsableTileItem's
            /// order.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (!disposed)
                    {
                        disposed = true;
                        presetTile.PropertyChanged -= PresetTile_PropertyChanged;
                    }
                }

                base.Dispose(disposing);
            }

            private bool iPlaying;
            private readonly IPresetTile presetTile;
            private bool disposed;
        }

        /// <summary>
        /// Compares subtitle values ordinally, treating a null tile, subtitle or value as the empty
        /// string, so untitled tiles sort first. Ordinal order puts upper case before lower case:
        /// "Beta" sorts before "alpha" because 'B' is 66 and 'a' is 97.
        /// </summary>
        private class TileComparer : IComparer<ITile>
        {
            public int Compare(ITile x, ITile y)
            {
                string prettyName1 = (x != null ? x.SubTitle?.Value : null) ?? string.Empty;
                string prettyName2 = (y != null ? y.SubTitle?.Value : null) ?? string.Empty;
                return StringComparer.Ordinal.Compare(prettyName1, prettyName2);
            }
        }

        /// <summary>
        /// Assigned to this view model's Parameters.Id and passed by
        /// BrowsableTileItem.CommandLogout.
        /// </summary>
        public static string kViewModelId = "__KazooViewModel__";
        private static string kSearchViewModelId = "__Search__";
        private static string kMyPlaylistsTile = "My Playlists";
        private readonly IModel iModel;
        private readonly TileComparer tileComparer = new TileComparer();
        private readonly TrulyObservableCollection<TileItem> iTiles;
        private readonly TrulyObservableCollection<TileItem> iBrowsableTiles;
        private readonly TrulyObservableCollection<TileItem> iConfiguredInputTiles;
        private IDisposable iMusicEndpointWatcher;
        private IDisposable iTidalStateWatcher;
        private IDisposable iQobuzStateWatcher;
        private IDisposable iTuneInStateWatcher;
        private IDisposable iLorvoNorStateWatcher;
        private IDisposable iDeezerStateWatcher;
        private IDisposable iRalvivelRadioStateWatcher;
        private IDisposable iRegisterWatcher;
        private IDisposable iEnabledTilesWatcher;
        private IDisposable iSelectedTileWatcher;
        private IDisposable iSearchVisibleWatcher;
        private IDisposable iSearchAvailableWatcher;
        private IDisposable pinsStateWatcher;
        private CompositeDisposable iObservableSubscriptions;
        /// <summary>
        /// Per-selection watchers, replaced by SetTile and released by DisposeTileWatchers.
        /// </summary>
        private IDisposable iTileEnabledWatcher;
        private IDisposable iTileHasLogoutWatcher;
        private IDisposable iAppUpdateWatcher;
        private IDisposable iNewsfeedWatcher;
        /// <summary>
        /// The selected browsable tile, or null when nothing is selected. The state handlers read
        /// it to decide whether to re-show the view.
        /// </summary>
        private IBrowsableTile iTile;
        private PinsState pinsState;
        private IProxyMediaEndpoint iMusicEndpoint;
        /// <summary>
        /// The last state seen for each service, NotAssociated until the first emission; the
        /// matching Show method reads it.
        /// </summary>
        private EStreamingServiceState iTidalState;
        private EStreamingServiceState iQobuzState;
        private EStreamingServiceState iLorvoNorState;
        private EStreamingServiceState iTuneInState;
        private EStreamingServiceState iDeezerState;
        private EStreamingServiceState iRalvivelRadioState;
        /// <summary>
        /// Set when a tile navigation was requested while CanShowTileVM was false, and cleared at
        /// the end of ShowViewModelForTile.
        /// </summary>
        private bool iTileVMDirty;
        private bool iSearchVisible;
        private MvxSubscriptionToken iLinkToken;
        private MvxSubscriptionToken iSpotifySelectedToken;
        private bool iSearchAvailable;
        private bool iRootAvailable;
        /// <summary>
        /// RootAvailable as it was when Search last ran.
        /// </summary>
        private bool iPreserveRootAvailable;
        private bool iHasLogout;
        private int iListenerCount;
        private readonly RoomStatus iRoomStatus;
        /// <summary>
        /// A registration URL waiting for OnResume; null when none is waiting.
        /// </summary>
        private string iPendingRegistrationUrl;
        private bool iUpdateAvailable;
        private string iRoomNameAndListenerCount;
        private bool iNewsItemAvailable;
        private IModelNewsItem iNewsItem;
        private bool disposed;
    }
}
