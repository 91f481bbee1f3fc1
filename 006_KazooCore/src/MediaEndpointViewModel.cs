/*
 * Base view model for browsing one media endpoint: it follows the current room and the chosen
 * endpoint, and on each endpoint report it rebuilds a snapshot reader plus a subclass-supplied
 * session controller that fills the snapshot. Selecting an item through CommandSet goes to
 * HandleMediaDatum, which either opens a child view model picked from the item's tags, the
 * endpoint type and the browse setting, or plays the item. Play, next and later actions send the
 * items to a track collector and hand the collected tracks to the room's playlist writer,
 * publishing progress and result notifications through the messenger. AvailableActions works out
 * the actions a selection allows, and ExecuteCommand dispatches them to the matching commands. The
 * selected datum and its index are written back into Parameters so that OnInitialised can restore
 * them when the view model is recreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;
using CyreTro.Os;
using CyreTro.MediaEndpoint.Support;
using System.Threading;
using CyreTro.Net.Core;
using meldaTo;
using System.Windows.Input;
using System.Threading.Tasks;
using Kazoo.Core.Controllers;
using Kazoo.Core.Models;
using Kazoo.Core.Common.ViewModels.Actions;
using Kazoo.Core.Playlists;
using Kazoo.Core.SnapshotHelpers;
using Kazoo.Core.ViewModels.Types;
using CyreTro.TuneIn.MediaEndpoint;
using Kazoo.Core.Pins;

namespace Kazoo.Core
{
    /// <summary>
    /// Subclasses supply the session controller that fills the snapshot. TNavigationParameters
    /// carries the endpoint id, the serialized datum being browsed and the saved selection.
    /// </summary>
    public abstract class MediaEndpointViewModel<TNavigationParameters>
        : SnapshotViewModel<IMediaDatum, TNavigationParameters>
        , IMediaEndpointViewModel
        where TNavigationParameters : MediaEndpointNavigationParameters
    {
        /// <summary>
        /// The container being browsed, deserialized from Parameters.DatumJson in OnInitialised.
        /// When it is null the view is the endpoint's top level (see IsRoot).
        /// </summary>
        protected IMediaDatum iDatum;
        /// <summary>
        /// Copied from Parameters in OnInitialised and passed on to AddToViewModel by AddTo.
        /// </summary>
        protected String iMediaEndpointId;
        private readonly ILocalisedTextProvider iLocalisationTextProvider;
        private readonly IDisposable iRoomWatcher;
        /// <summary>
        /// The room from the latest UpdateRoom call, possibly null. PlayNow uses it to play a
        /// single station or mix directly.
        /// </summary>
        private IStandardRoom iRoom;

        /// <summary>
        /// Replaced in OnInitialised. It feeds UpdateMediaEndpoint.
        /// </summary>
        private IDisposable iEndpointWatcher;
        /// <summary>
        /// Set by UpdateMediaEndpoint and may be null. CommandSet, HasArtwork, Favourite and track
        /// collection all read it.
        /// </summary>
        private IProxyMediaEndpoint iMediaEndpoint;

        /// <summary>
        /// The playlist writer for the current room and its insert-available watcher. Both are
        /// created in UpdateRoom and released in DisposeRoomStateWatchers.
        /// </summary>
        private IKazooPlaylistWriter iPlaylistWriter;
        private IDisposable iWatcherInsertAvailable;
        /// <summary>
        /// Gates every play and AddTo action through InsertAllowed.
        /// </summary>
        private bool iInsertAvailable;

        protected ISnapshotReader<IMediaDatum> iSnapshotReader;

        private SessionController iSessionController;

        /// <summary>
        /// The selection is mirrored into Parameters by the Selected and SelectedIndex setters, so
        /// it survives a rebuild from those parameters.
        /// </summary>
        private IMediaDatum iSelected;
        private int iSelectedIndex;

        protected readonly String iId;

        /// <summary>
        /// Keeps SelectedIndex matched to the selected datum's position in the snapshot and reports
        /// it through a callback.
        /// </summary>
        private SnapshotItemIndexTracker iSnapshotIndexTracker;
        private IDisposable iFirstItemWatcher;
        /// <summary>
        /// Ensures NavigateDownOnFirstItem acts on the first item report, and on later ones only
        /// when ShouldReselectFirstItemOnSnapshotChange allows it.
        /// </summary>
        private Boolean iFirstItemCalledBack;

        /// <summary>
        /// Belongs to the artwork sample in progress. It is cancelled when a new sample starts and
        /// when the view model is disposed.
        /// </summary>
        private CancellationTokenSource iHasArtworkCancellationToken;
        protected readonly ITagManager iTagManager;

        /// <summary>
        /// Set once in Dispose. Async paths (HasArtwork, the first-item watcher and UpdateRoom)
        /// check it so they stop acting after teardown.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// An auto-set action saved while the view is suspended. OnResume runs it once and then
        /// clears it.
        /// </summary>
        private Action iAutoSetOnResume;
        protected abstract SessionController CreateSessionController(IUpdateableSessionModel<IMediaDatum> aUpdatableSessionModel, IProxyMediaEndpoint aMediaEndpoint);

        private readonly IDisposable iSubscriptionToNavigation;
        /// <summary>
        /// Mirrors the navigation controller's Navigating stream. HandleMediaDatum ignores
        /// selections while it is true.
        /// </summary>
        private bool iNavigating;

        /// <summary>
        /// SnapshotPageSize returns this for Tidal endpoints instead of the base page size.
        /// </summary>
        private const UInt32 kTidalSnapshotPageSize = 50;

        private bool hasError;
        private readonly ICommand commandRetry;

        /// <summary>
        /// The most tracks one collection may gather; it is handed to the collector policy in
        /// CreateTrackCollector.
        /// </summary>
        private const int kTrackCollectorMax = 1000;
        /// <summary>
        /// One token shared by every CollectAndPlay call; it is disposed with the view model.
        /// </summary>
        private readonly CancellationTokenSource trackCollectionCancellationToken = new CancellationTokenSource();

        private IDisposable pinsWatcher;
        private bool pinsAvailable;
        private IPinsController pinsController;

        /// <summary>
        /// Follows the pins manager's Available state through pinsWatcher. The setter raises change
        /// notification.
        /// </summary>
        public bool PinsAvailable
        {
            get { return pinsAvailable; }
            private set { SetProperty(ref pinsAvailable, value); }
        }

        /// <summary>
        /// Creates the watchers and subscriptions that Dispose releases later. Endpoint loading
        /// does not start here; it waits for OnInitialised.
        /// </summary>
        protected MediaEndpointViewModel(IModel aModel)
            : base(aModel)
        {
            iRoomWatcher = aModel.Room.CreateWatcher(UpdateRoom);
            // A per-instance GUID that links the +, ~ and - log lines of one view model instance.
            iId = Guid.NewGuid().ToString();
            Model.Log.Write(String.Format("+MediaEndpointViewModel ({0}) - {1}", iId, GetType()));
            iTagManager = aModel.TagManager;

            iSubscriptionToNavigation = Model.NavigationController.Navigating.Subscribe(navigating => iNavigating = navigating);
            iLocalisationTextProvider = Mvx.Resolve<ILocalisedTextProvider>();
            // Retry clears HasError, which SessionError sets, and rebuilds the reader and session
            // for the endpoint already held.
            commandRetry = new MvxCommand(() =>
                {
                    HasError = false;
                    // If no endpoint is held, UpdateMediaEndpoint only disposes the old reader and
                    // leaves nothing loaded.
                    UpdateMediaEndpoint(new NeverNull<IProxyMediaEndpoint>(iMediaEndpoint));
                });
            pinsWatcher = aModel.PinsManager.State.CreateWatcher(state => PinsAvailable = state.Available);
            pinsController = new PinsController(aModel.PinsManager);
            // Sends session failures from the base snapshot machinery to SessionError, which logs
            // them and shows the error state.
            ErrorCallback = SessionError;
        }       

        /// <summary>
        /// Maps an action chosen from AvailableActions onto its command. The play, add and
        /// favourite commands take the whole selection, while pin and information act on one datum.
        /// </summary>
        public void ExecuteCommand(EActions action, IEnumerable<IMediaDatum> datums)
        {
            switch (action)
            {
                case EActions.EA_PlayNow:
                    CommandPlayNow.Execute(datums);
                    break;
                case EActions.EA_PlayNext:
                    CommandPlayNext.Execute(datums);
                    break;
                case EActions.EA_PlayLater:
                    CommandPlayLater.Execute(datums);
                    break;
                case EActions.EA_AddTo:
                    CommandAddto.Execute(datums);
                    break;
                case EActions.EA_Favourite:
                    CommandFavourite.Execute(datums);
                    break;
                case EActions.EA_UnFavourite:
                    CommandUnFavourite.Execute(datums);
                    break;
                case EActions.EA_PinItem:
                    // Pinning acts on exactly one datum; Single() throws if the sequence holds
                    // more or fewer.
                    Do.Assert(datums.Count() == 1);
                    CommandPin.Execute(datums.Single());
                    break;
                case EActions.EA_ContainerInformation:
                case EActions.EA_AlbumInformation:
                case EActions.EA_PlaylistInformation:
                case EActions.EA_ShowInformation:
                case EActions.EA_TrackInformation:
                case EActions.EA_RadioInformation:
                    // All the information actions share one command. It picks the container or the
                    // track information view from the first datum's types, so the particular enum
                    // value does not change the view.
                    CommandInformation.Execute(datums.First());
                    break;
                default:
                    Do.Assert(false);
                    break;
            }
        }

        public bool HasError
        {
            set
            {
                SetProperty(ref hasError, value);
            }
            get
            {
                return hasError;
            }
        }

        public ICommand CommandRetry => commandRetry;

        /// <summary>
        /// The deferred auto-set runs after the base resume and is then cleared, so later resumes
        /// do not repeat the navigation.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (iAutoSetOnResume != null)
            {
                iAutoSetOnResume();
                iAutoSetOnResume = null;
            }
        }

        /// <summary>
        /// The placeholder for snapshot items. HandleMediaDatum treats it like null, and
        /// CollectAndPlay filters out items of its type.
        /// </summary>
        protected override IMediaDatum CreateDefaultItem()
        {
            return UnavailableMediaDatum.Instance;
        }

        /// <summary>
        /// The base is disposed first. The local teardown runs only for disposing == true, and only
        /// once because of the disposed flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    
                    
pinsController.Dispose();
                    pinsWatcher.Dispose();
                    trackCollectionCancellationToken.Dispose();
                    iSubscriptionToNavigation.Dispose();

                    Model.Log.Write(String.Format("-MediaEndpointViewModel ({0}) - {1}", iId, GetType()));

                    DisposeSnapshotIndexTracker();

                    iEndpointWatcher?.Dispose();
                    iEndpointWatcher = null;
                    // The endpoint is cleared after its watcher is released, so no late report can
                    // set it again.
                    iMediaEndpoint = null;

                    // DisposeExistingReader asserts the watchable thread, so Dispose must run on
                    // that thread.
                    DisposeExistingReader();
                    // Resets InsertAvailable and releases the playlist writer before the room
                    // watcher itself is disposed.
                    DisposeRoomStateWatchers();

                    iRoomWatcher.Dispose();

                    iFirstItemWatcher?.Dispose();
                    iFirstItemWatcher = null;

                    // Cancels any artwork sample still running, so it is asked to stop before it
                    // can trigger navigation.
                    iHasArtworkCancellationToken?.Cancel();
                    iHasArtworkCancellationToken = null;
                }
            }
        }

        /// <summary>
        /// True when no datum was deserialized from the parameters, meaning the endpoint's top
        /// level is shown.
        /// </summary>
        public override bool IsRoot
        {
            get
            {
                return iDatum == null;
            }
        }

        /// <summary>
        /// Subclasses may override these; by default the header is hidden at the root and Metadata
        /// is the browsed datum.
        /// </summary>
        public virtual bool HideHeader
        {
            get
            {
                return IsRoot;
            }
        }

        public virtual IMediaDatum Metadata
        {
            get
            {
                return iDatum;
            }
        }

        /// <summary>
        /// Setting Selected writes the serialized datum into Parameters.SelectedDatumJson, which
        /// OnInitialised reads back.
        /// </summary>
        public IMediaDatum Selected
        {
            get { return iSelected; }
            private set
            {
                iSelected = value;
                Parameters.SelectedDatumJson = iTagManager.SerializeDatum(value);
                RaisePropertyChanged(() => Selected);
            }
        }

        public bool InsertAvailable
        {
            get { return iInsertAvailable; }
        }

        /// <summary>
        /// The order matters: the endpoint id and iDatum must be set before the endpoint watcher is
        /// created, because that watcher reports at once and the session browses iDatum. The
        /// selection is restored after that.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();

            // A null MediaEndpointId would leave nothing to look up in MediaEndpointManager.
            Do.Assert(Parameters.MediaEndpointId != null);
            iMediaEndpointId = Parameters.MediaEndpointId;

            Model.Log.Write(String.Format("~MediaEndpointViewModel Init ({0}) - {1}", iId, iMediaEndpointId));

            iDatum = iTagManager.DeserializeDatum(Parameters.DatumJson);
            RaisePropertyChanged(() => Metadata);

            // The watcher reports the endpoint at once, and the session browses iDatum.
            if (iEndpointWatcher != null)
            {
                iEndpointWatcher.Dispose();
            }
            // Replaces any earlier watcher, so re-initialising does not leave two sessions fed.
            iEndpointWatcher = Model.MediaEndpointManager.MediaEndpoint(iMediaEndpointId).CreateWatcher(UpdateMediaEndpoint);

            // These assignments bypass the Selected and SelectedIndex setters, so Parameters is
            // not rewritten with the values it just supplied.
            iSelected = iTagManager.DeserializeDatum(Parameters.SelectedDatumJson);
            RaisePropertyChanged(() => Selected);

            iSelectedIndex = Parameters.SelectedIndex;
            RaisePropertyChanged(() => SelectedIndex);
            // Starts tracking the restored selection. Until the tracker reports, SelectedIndex
            // holds the saved index, or -1 when no datum was saved.
            UpdateSelectedIndex(iSelected);
        }

        /// <summary>
        /// Replaces the browsed datum without raising Metadata change; overrides or callers raise
        /// it if the view needs it.
        /// </summary>
        protected virtual void SetMetadata(IMediaDatum aMediaDatum)
        {
            iDatum = aMediaDatum;
        }

        /// <summary>
        /// The null-conditional chain keeps logging from throwing if Model or its log is gone.
        /// HasError is set either way, and it shows the retry state.
        /// </summary>
        protected virtual void SessionError(Exception exception)
        {
            Model?.Log?
                .With("MediaEndpointViewModel", "SessionError")
                .Write("Failed to load or readfrom the Snapshot", exception);

            HasError = true;
        }

        /// <summary>
        /// Releases the reader first and then its session controller, and nulls both. Calling it
        /// again is harmless, and it must run on the watchable thread.
        /// </summary>
        protected void DisposeExistingReader()
        {
            Model.WatchableThread.Assert();
            if (iSnapshotReader != null)
            {
                iSnapshotReader.Dispose();
                iSnapshotReader = null;
            }

            if(iSessionController != null)
            {
                iSessionController.Dispose();
                iSessionController = null;
            }
        }

        /// <summary>
        /// It is -1 when nothing is selected. The setter also stores the value in
        /// Parameters.SelectedIndex.
        /// </summary>
        public int SelectedIndex
        {
            get { return iSelectedIndex; }
            private set
            {
                iSelectedIndex = value;
                Parameters.SelectedIndex = value;
                RaisePropertyChanged(() => SelectedIndex);
            }
        }

        /// <summary>
        /// Each command getter builds a new MvxCommand on every read, so bindings get a fresh
        /// instance each time.
        /// </summary>
        public virtual ICommand CommandPin
        {
            get
            {
                return new MvxCommand<IMediaDatum>(datum =>
                {
                    ShowViewModel<PinsSelectionViewModel, PinsSelectionViewModelParams>(new PinsSelectionViewModelParams(datum));
                    Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "Pin" } });
                });
            }
        }

        /// <summary>
        /// The analytics event is recorded right after PlayNow starts, before track collection has
        /// finished, whatever the outcome.
        /// </summary>
        public virtual ICommand CommandPlayNow
        {
            get
            {
                return new MvxCommand<IList<IMediaDatum>>(datums =>
                {
                    PlayNow(datums);
                    Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "PlayNow" } });
                });
            }
        }

        public virtual ICommand CommandPlayNext
        {
            get
            {
                return new MvxCommand<IList<IMediaDatum>>(datums =>
                {
                    PlayNext(datums);
                    Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "PlayNext" } });
                });
            }
        }

        public virtual ICommand CommandPlayLater
        {
            get
            {
                return new MvxCommand<IList<IMediaDatum>>(datums =>
                {
                    PlayLater(datums);
                    Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "PlayLater" } });
                });
            }
        }

        /// <summary>
        /// Unlike the other commands, AddTo records its own analytics event.
        /// </summary>
        public virtual ICommand CommandAddto
        {
            get
            {
                return new MvxCommand<IList<IMediaDatum>>(AddTo);
            }
        }

        public virtual ICommand CommandFavourite
        {
            get
            {
                return new MvxCommand<IList<IMediaDatum>>(datums =>
                {
                    Favourite(datums, true);
                    Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "Favourite" } });
                });
            }
        }

        public virtual ICommand CommandUnFavourite
        {
            get
            {
                return new MvxCommand<IList<IMediaDatum>>(datums =>
                {
                    Favourite(datums, false);
                    Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "Unfavourite" } });
                });
            }
        }

        /// <summary>
        /// A null datum is ignored. A datum with any type tag is treated as a container, and one
        /// with no type tags opens track information.
        /// </summary>
        public virtual ICommand CommandInformation
        {
            get
            {
                return new MvxCommand<IMediaDatum>(d =>
                {
                    if (d == null)
                        return;

                    if (d.Type.Count() > 0)
                    {
                        ShowViewModel<ContainerInformationViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(d));
                        Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "ContainerInformation" } });
                    }
                    else
                    {
                        ShowViewModel<TrackInformationViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(d));
                        Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "TrackInformation" } });
                    }
                });
            }
        }

        /// <summary>
        /// Routes a tap to HandleMediaDatum with the endpoint's list capability. With no endpoint
        /// it only writes a log line.
        /// </summary>
        public virtual ICommand CommandSet
        {
            get
            {
                return new MvxCommand<IMediaDatum>(d =>
                {
                    if (iMediaEndpoint != null)
                    {
                        HandleMediaDatum(d, iMediaEndpoint.SupportsList());
                    }
                    else
                    {
                        Model.Log.Write("Bug https://tracker.example/story/show/134159761");
                    }
                });
            }
        }

        /// <summary>
        /// Decides what a selection does. Containers other than episodes, stations and mixes open a
        /// child browse view chosen by the first matching branch. Anything else is played if it has
        /// a Uri, or an unavailable-track error is shown if it does not.
        /// </summary>
        internal void HandleMediaDatum(IMediaDatum aMediaDatum, bool aSupportsList)
        {
            // ignore set operations whilst navigating as this can cause unexpected navigation complicating 
            // back navigation behaviour.
            if (iNavigating || iIsSuspended)
                return;

            // The selection and its tracked index are updated even for null or the unavailable
            // placeholder; only navigation and playback are skipped for those.
            Selected = aMediaDatum;
            UpdateSelectedIndex(aMediaDatum);

            if (aMediaDatum != null && aMediaDatum != UnavailableMediaDatum.Instance)
            {
                if (Model.TagManager.IsContainer(aMediaDatum) && !Model.TagManager.IsEpisode(aMediaDatum) && !Model.TagManager.IsStation(aMediaDatum) && !Model.TagManager.IsMix(aMediaDatum))
                {
                    // The branch order decides the view. A playlist on the Playlists endpoint
                    // opens the editor before the general album, playlist or show branch can match
                    // it.
                    if (Model.TagManager.IsPlaylist(aMediaDatum) && Parameters.MediaEndpointType == MediaEndpointType.Playlists)
                    {
                        ShowViewModel<EditPlaylistViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                    }
                    else if (Model.TagManager.IsPlaylistFolderContainer(aMediaDatum) && Parameters.MediaEndpointType.IsMyMusicEndpoint())
                    {
                        ShowViewModel<SimpleHeaderWithActionsTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                    }
                    else if (Model.TagManager.IsAlbum(aMediaDatum) || Model.TagManager.IsPlaylist(aMediaDatum) || Model.TagManager.IsShow(aMediaDatum))
                    {
                        ShowViewModel<MyMusicAlbumViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                    }
                    else if (Model.TagManager.IsArtist(aMediaDatum))
                    {
                        // For an artist, endpoints that support lists always get the grid.
                        // Otherwise HasArtwork chooses grid or list from the browse setting or by
                        // sampling artwork.
                        if (aSupportsList)
                        {
                            ShowViewModel<MyMusicArtistGridViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                        }
                        else
                        {
                            HasArtwork(aMediaDatum, result =>
                            {
                                if (result)
                                {
                                    ShowViewModel<MyMusicArtistGridViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                                }
                                else
                                {
                                    ShowViewModel<MyMusicArtistListViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                                }
                            });
                        }
                    }
                    else if (Model.TagManager.IsComposer(aMediaDatum))
                    {
                        ShowViewModel<MyMusicComposerViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                    }
                    else if (Model.TagManager.IsArtworkContainer(aMediaDatum))
                    {
                        ShowViewModel<MyMusicArtworkViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                    }
                    else if (aMediaDatum.GetFilteredType(iTagManager).Count() == 1 && !Parameters.MediaEndpointType.IsMyMusicEndpoint())
                    {
                        if (Parameters.MediaEndpointType == MediaEndpointType.TuneIn)
                        {
                            ShowViewModel<SimpleHeaderTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                        }
                        else if (Parameters.MediaEndpointType == MediaEndpointType.Tidal)
                        {
                            ShowViewModel<SimpleHeaderWithActionsTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                        } else if (Parameters.MediaEndpointType == MediaEndpointType.LorvoNor)
                        {
                            ShowViewModel<SimpleHeaderWithArtworkTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                        }
                        else
                        {
                            ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                        }
                    }
                    else
                    {
                        // The fallback for other containers. List-capable endpoints choose by
                        // whether the type tags include track or tracks, and the rest decide
                        // through HasArtwork.
                        if (aSupportsList)
                        {
                            if (aMediaDatum.Type.Any(x => x == iTagManager.Audio.Track || x == iTagManager.Audio.Tracks))
                            {
                                if (Parameters.MediaEndpointType != MediaEndpointType.Tidal)
                                {
                                    ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                                }
                                else
                                {
                                    ShowViewModel<SimpleHeaderWithActionsTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                                }
                            }
                            else
                            {
                                ShowViewModel<MyMusicViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                            }
                        }
                        else
                        {
                           HasArtwork(aMediaDatum, result =>
                            {
                                if (result)
                                {
                                    ShowViewModel<MyMusicViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                                }
                                else
                                {
                                    ShowViewModel<MyMusicTrackViewModel, MediaEndpointNavigationParameters>(CreateChildNavigationParameters(aMediaDatum));
                                }
                            });
                        }
                    }
                }
                else
                {
                    // A non-container with no Uri cannot be played, so the user is told the track
                    // is unavailable.
                    if (aMediaDatum[Model.TagManager.Audio.Uri] == null)
                    {
                        IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.TrackUnavailable));
                    }
                    else
                    {
                        PlayNow(new List<IMediaDatum>() { aMediaDatum });
                    }
                }
            }
        }

        /// <summary>
        /// A child view browses the same endpoint as this one, with the selected datum serialized
        /// as its DatumJson. Its other parameter fields keep their default values.
        /// </summary>
        private MediaEndpointNavigationParameters CreateChildNavigationParameters(IMediaDatum aMediaDatum)
        {
            return new MediaEndpointNavigationParameters()
            {
                MediaEndpointType = Parameters.MediaEndpointType,
                MediaEndpointId = Parameters.MediaEndpointId,
                DatumJson = Model.TagManager.SerializeDatum(aMediaDatum)
            };
        }

        /// <summary>
        /// Reports through aOnHasArtwork whether a grid should be used. Grid and List settings
        /// answer at once, and Auto samples the container's artwork asynchronously using this
        /// view's page size. A new call cancels the previous sample, and after disposal it returns
        /// without calling back.
        /// </summary>
        private void HasArtwork(IMediaDatum aMediaDatum, Action<bool> aOnHasArtwork)
        {
            if (iHasArtworkCancellationToken != null)
            {
                iHasArtworkCancellationToken.Cancel();
                iHasArtworkCancellationToken = null;
            }

            if (disposed)
                return;

            if (Model.Settings.BrowseView == EBrowseView.Auto)
            {
                if (iMediaEndpoint != null)
                {
                    iHasArtworkCancellationToken = new CancellationTokenSource();
                    new ContainerArtworkSampler(Model, SnapshotPageSize).Sample(iMediaEndpoint, aMediaDatum, iHasArtworkCancellationToken.Token, aOnHasArtwork);
                }
                else
                {
                    // With no endpoint to sample, Auto falls back to the list layout.
                    aOnHasArtwork(false);
                }
            }
            else if (Model.Settings.BrowseView == EBrowseView.Grid)
            {
                aOnHasArtwork(true);
            }
            else if (Model.Settings.BrowseView == EBrowseView.List)
            {
                aOnHasArtwork(false);
            }
        }

        /// <summary>
        /// The null check covers reads made before Parameters is assigned; in that case the base
        /// page size is used.
        /// </summary>
        protected override uint SnapshotPageSize
        {
            get
            {
                return Parameters != null && Parameters.MediaEndpointType == MediaEndpointType.Tidal 
                            ? kTidalSnapshotPageSize
                            : base.SnapshotPageSize;
            }
        }

        /// <summary>
        /// A null datum shows BlankViewModel, which clears the detail pane. Any other datum goes
        /// through CommandSet and so HandleMediaDatum.
        /// </summary>
        public ICommand CommandAutoSet
        {
            get
            {
                return new MvxCommand<IMediaDatum>(d =>
                {
                    if (d == null)
                    {
                        ShowViewModel<BlankViewModel, NavigationParameters>(new NavigationParameters());
                    }
                    else
                    {
                        CommandSet.Execute(d);
                    }
                });
            }
        }

        /// <summary>
        /// An empty list does nothing. One station or mix with a Uri, with a room available, is
        /// played by the room itself. Every other case collects tracks and replaces the playlist
        /// through the writer.
        /// </summary>
        protected void PlayNow(IList<IMediaDatum> aList)
        {
            if (aList.Count == 0)
                return;

            // If selecting a radio station or mix with exactly one selected item and an endpoint which implements StandardRoom
            // Use that room to play the item instead of copying its tracks.
            // Fallback to old behaviour if anything doesn't hold.
            if (aList.Count == 1 && iRoom != null)
            {
                var datum = aList[0];
                // Both null-conditionals are needed: the datum may be null, and it may have no Uri
                // tag.
                var uri = datum?[iTagManager.Audio.Uri]?.Value;

                if (datum != null && !String.IsNullOrEmpty(uri))
                {
                    if (iTagManager.IsStation(datum))
                    {
                        iRoom.Play(uri, datum);
                        var messenger = Mvx.Resolve<IMvxMessenger>();
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Info, EMessageNotification.SetStation));
                        return;
                    }
                    if (iTagManager.IsMix(datum))
                    {
                        iRoom.PlayMix(uri);
                        var messenger = Mvx.Resolve<IMvxMessenger>();
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Info, EMessageNotification.SetMix));
                        return;
                    }
                }
            }
            // With no room there is no writer, and the request is dropped without a notification.
            if (iPlaylistWriter != null)
            {
                CollectAndPlay(aList, iPlaylistWriter.Play);
            }
        }

        protected void PlayNext(IList<IMediaDatum> aList)
        {
            if (iPlaylistWriter != null)
            {
                CollectAndPlay(aList, iPlaylistWriter.PlayNext);
            }
        }

        protected void PlayLater(IList<IMediaDatum> aList)
        {
            if (iPlaylistWriter != null)
            {
                CollectAndPlay(aList, iPlaylistWriter.PlayLater);
            }
        }

        /// <summary>
        /// Publishes a collecting notice, then collects playable tracks from the endpoint for the
        /// given datums using the current UI language. A cancelled collection is silent. A faulted
        /// one, or one that yields no usable tracks, publishes an error. Otherwise the tracks go to
        /// taskFn, and its completion publishes success or failure.
        /// </summary>
        private void CollectAndPlay(IEnumerable<IMediaDatum> datums, Func<IEnumerable<IMediaDatum>, Task> taskFn)
        {
            IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new MessageNotification(this, EMessageNotificationType.Info, EMessageNotification.CollectingTracks));

            CreateTrackCollector().Collect(iMediaEndpoint, datums, trackCollectionCancellationToken.Token, new String[] { Mvx.Resolve<ILocalisedTextProvider>().Language })
                .ContinueWith(tracksTask =>
                {
                    if (tracksTask.IsCanceled)
                        return;

                    if (tracksTask.IsFaulted)
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.AppendDsTrackFailed, tracksTask.Exception.Message));
                        return;
                    }

                    // Unavailable placeholders are dropped, so a selection that resolves only to
                    // placeholders ends with the "No tracks found" error.
                    var tracks = tracksTask.Result.Where(track => !(track is UnavailableMediaDatum))?.ToList();
                    if (tracks.Any())
                        taskFn(tracks).ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.AppendDsTrackFailed, t.Exception.Message));
                            }
                            else
                            {
                                // The count picks the message: 1 track gives the single-track
                                // success, and 7 tracks give the plural message carrying 7.
                                if (tracks.Count() == 1)
                                {
                                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.AppendDsTrackSuccess));
                                }
                                else
                                {
                                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.AppendDsTracksSuccess, tracks.Count()));
                                }
                            }
                        });
                    else
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.AppendDsTrackFailed, "No tracks found"));
                    }
                });
        }

        /// <summary>
        /// The default collector is capped at kTrackCollectorMax (1000) tracks by its policy.
        /// Subclasses may override it to collect differently.
        /// </summary>
        protected virtual ITrackCollector CreateTrackCollector()
        {
            StandardTrackCollectorPolicy policy = new StandardTrackCollectorPolicy(Model.TagManager, kTrackCollectorMax);
            return new TrackCollector(Model.WatchableThread, policy);
        }

        /// <summary>
        /// On a TuneIn endpoint that is not authenticated, the password view opens and nothing is
        /// changed. Otherwise each datum is set separately, and each completion publishes a notice;
        /// for a list of 3, that is three notices each carrying the count 3.
        /// </summary>
        protected void Favourite(IList<IMediaDatum> aList, Boolean aState)
        {
            if (iMediaEndpoint is ITuneInEndpoint)
            {
                ITuneInEndpoint tuneInEndpoint = iMediaEndpoint as ITuneInEndpoint;
                if (!tuneInEndpoint.IsAuthenticated)
                {
                    ShowViewModel<TuneInPasswordViewModel>();
                    return;
                }
            }

            foreach (IMediaDatum datum in aList)
            {
                Model.FavouritesManager.SetFavourited(datum, aState, () =>
                {
                    IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();
                    if (aList.Count > 1)
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, aState ? EMessageNotification.FavouritedMultipleSuccess : EMessageNotification.UnFavouritedMultipleSuccess, aList.Count));
                    }
                    else
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, aState ? EMessageNotification.FavouritedSingleSuccess : EMessageNotification.UnFavouritedSingleSuccess));
                    }
                });
            }
        }

        /// <summary>
        /// Combines the actions of a selection. The first datum's actions form the start. A datum
        /// with no actions empties the result. Information and pin actions are dropped for multiple
        /// items, and AddTo, PlayNext and PlayLater remain only if every datum offers them. An
        /// empty list yields no actions.
        /// </summary>
        public IList<EActions> AvailableActions(IList<IMediaDatum> aMediaDatums)
        {
            List<EActions> actions = new List<EActions>();

            if (aMediaDatums.Count() > 0)
            {
                bool first = true;
                foreach (IMediaDatum datum in aMediaDatums)
                {
                    IList<EActions> datumAction = AvailableActions(datum);

                    if (!datumAction.Any())
                        return new List<EActions>();

                    if (first)
                    {
                        actions.AddRange(datumAction);
                    }
                    else
                    {
                        actions.Remove(EActions.EA_ContainerInformation);
                        actions.Remove(EActions.EA_AlbumInformation);
                        actions.Remove(EActions.EA_PlaylistInformation);
                        actions.Remove(EActions.EA_TrackInformation);
                        actions.Remove(EActions.EA_RadioInformation);
                        actions.Remove(EActions.EA_ShowInformation);
                        actions.Remove(EActions.EA_PinItem);

                        if (!datumAction.Contains(EActions.EA_AddTo))
                        {
                            actions.Remove(EActions.EA_AddTo);
                        }

                        if (datumAction.Contains(EActions.EA_PlayNow))
                        {
                            if (!datumAction.Contains(EActions.EA_PlayNext) && !datumAction.Contains(EActions.EA_PlayLater))
                                actions.Remove(EActions.EA_PlayNow);
                        }

                        if (!datumAction.Contains(EActions.EA_PlayNext))
                        {
                            actions.Remove(EActions.EA_PlayNext);
                        }

                        if (!datumAction.Contains(EActions.EA_PlayLater))
                        {
                            actions.Remove(EActions.EA_PlayLater);
                        }

                        // In a mixed selection Favourite wins. If item A is favourited
                        // (UnFavourite) and item B is not (Favourite), the result swaps
                        // UnFavourite for Favourite.
                        if (datumAction.Contains(EActions.EA_Favourite))
                        {
                            if (actions.Remove(EActions.EA_UnFavourite))
                                actions.Add(EActions.EA_Favourite);
                        }

                    }
                    
                    first = false;
                }
            }

            return actions;
        }


        /// <summary>
        /// Watches snapshot item 0. On the first report, and on later non-initial reports when
        /// reselection is allowed, it tells aCallback whether to auto-select and then auto-sets the
        /// item or a blank view. While suspended the auto-set is stored for OnResume, and only the
        /// latest one is kept.
        /// </summary>
        public void NavigateDownOnFirstItem(Action<bool> aCallback)
        {
            if (Parameters.PreventNavigateDownOnFirstItem)
                return;

            if (disposed)
                return;

            // Replaces any earlier watcher, so only one first-item watcher is active.
            if (iFirstItemWatcher != null)
            {
                iFirstItemWatcher.Dispose();
            }

            iFirstItemWatcher = new SnapshotItemCacheWatcher(Model.WatchableThread, this, 0, (item, initial) =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    if (!iFirstItemCalledBack || (!initial && ShouldReselectFirstItemOnSnapshotChange))
                    {
                        bool autoSelect = Model.TagManager.ShouldAutoSelectFirstItem(item);
                        aCallback(autoSelect);

                        // A null setItem makes CommandAutoSet show BlankViewModel instead of
                        // opening the item.
                        var setItem = autoSelect ? item : null;

                        if (iIsSuspended)
                        {
                            iAutoSetOnResume = () => CommandAutoSet.Execute(setItem);
                        }
                        else
                        {
                            CommandAutoSet.Execute(setItem);
                        }

                        iFirstItemCalledBack = true;
                    }
                });
        }

        /// <summary>
        /// Subclasses return false to act only on the first report, ignoring later snapshot changes
        /// to item 0.
        /// </summary>
        protected virtual bool ShouldReselectFirstItemOnSnapshotChange
        {
            get
            {
                return true;
            }
        }

        private void DisposeSnapshotIndexTracker()
        {
            if (iSnapshotIndexTracker != null)
            {
                iSnapshotIndexTracker.Dispose();
                iSnapshotIndexTracker = null;
            }
        }

        /// <summary>
        /// Always replaces the tracker. A non-null datum gets a new tracker that updates
        /// SelectedIndex as the snapshot changes, and null sets the index to -1 straight away.
        /// </summary>
        private void UpdateSelectedIndex(IMediaDatum aMediaDatum)
        {
            DisposeSnapshotIndexTracker();
            if (aMediaDatum != null)
            {
                iSnapshotIndexTracker = new SnapshotItemIndexTracker(Model.WatchableThread, this, aMediaDatum, index => SelectedIndex = index);
            }
            else
            {
                SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Works out actions for one datum. The play actions need InsertAllowed. Containers with
        /// type tags, other than episodes and stations, get AddTo, favourite and a container-kind
        /// information action. The rest get AddTo unless they are stations, plus favourite and
        /// station, show or track information.
        /// </summary>
        private IList<EActions> AvailableActions(IMediaDatum aMediaDatum)
        {
            var actions = new List<EActions>();

            if (aMediaDatum != null)
            {
                if (InsertAllowed(aMediaDatum))
                {
                    actions.Add(EActions.EA_PlayNow);
                    actions.Add(EActions.EA_PlayNext);
                    actions.Add(EActions.EA_PlayLater);
                }

                if(CanPin(aMediaDatum))
                {
                    actions.Add(EActions.EA_PinItem);
                }

                if (aMediaDatum.Type.Count() > 0 && !Model.TagManager.IsEpisode(aMediaDatum) && !Model.TagManager.IsStation(aMediaDatum))
                {
                    if (InsertAllowed(aMediaDatum))
                    {
                        actions.Add(EActions.EA_AddTo);
                    }

                    if (Model.FavouritesManager.CanFavourite(aMediaDatum))
                    {
                        if (Model.FavouritesManager.IsFavourited(aMediaDatum))
                        {
                            actions.Add(EActions.EA_UnFavourite);
                        }
                        else
                        {
                            actions.Add(EActions.EA_Favourite);
                        }
                    }

                    if (Model.TagManager.IsPlaylist(aMediaDatum))
                    {
                        actions.Add(EActions.EA_PlaylistInformation);
                    }else if (Model.TagManager.IsAlbum(aMediaDatum))
                    {
                        actions.Add(EActions.EA_AlbumInformation);
                    }
                    else
                    {
                        actions.Add(EActions.EA_ContainerInformation);
                    }
                }
                else
                {
                    if (Model.TagManager.IsStation(aMediaDatum))
                    {
                        // Stations keep only PlayNow among the play actions, because PlayNow is
                        // played by the room.
                        actions.Remove(EActions.EA_PlayNext);
                        actions.Remove(EActions.EA_PlayLater);
                    }

                    if (!Model.TagManager.IsStation(aMediaDatum))
                    {
                        if (InsertAllowed(aMediaDatum))
                        {
                            actions.Add(EActions.EA_AddTo);
                        }
                    }

                    if (Model.FavouritesManager.CanFavourite(aMediaDatum))
                    {
                        if (Model.FavouritesManager.IsFavourited(aMediaDatum))
                        {
                            actions.Add(EActions.EA_UnFavourite);
                        }
                        else
                        {
                            actions.Add(EActions.EA_Favourite);
                        }
                    }
                    
                    if (Model.TagManager.IsStation(aMediaDatum))
                    {
                        actions.Add(EActions.EA_RadioInformation);
                    }
                    else if (Model.TagManager.IsShow(aMediaDatum))
                    {
                        actions.Add(EActions.EA_ShowInformation);
                    }
                    else
                    {
                        actions.Add(EActions.EA_TrackInformation);
                    }
                }
            }
            return actions;
        }

        private bool CanPin(IMediaDatum datum) => pinsController.CanPin(datum);
        
        /// <summary>
        /// Inserting needs the room's writer to allow it, and a datum that is either a container
        /// (any type tag) or a playable item with a Uri.
        /// </summary>
        private bool InsertAllowed(IMediaDatum aMediaDatum)
        {
            return iInsertAvailable && ((aMediaDatum.Type.Count() > 0) ||
                                        (aMediaDatum.Type.Count() == 0 && aMediaDatum[Model.TagManager.Audio.Uri] != null));
        }

        /// <summary>
        /// Each endpoint report starts a new session. The old reader and session are disposed, and
        /// for a non-null endpoint a new reader and a subclass session controller are created and
        /// asked to generate the snapshot. A null report leaves the view with no reader.
        /// </summary>
        private void UpdateMediaEndpoint(INeverNull<IProxyMediaEndpoint> aMediaEndpoint)
        {
            Model.Log.Write(String.Format("~MediaEndpointViewModel UpdateMediaEndpoint ({0}) - {1}", iId, aMediaEndpoint.Value?.Id));

            // This runs before the endpoint field changes, so the old session is released while it
            // still belongs to the old endpoint.
            DisposeExistingReader();

            iMediaEndpoint = aMediaEndpoint.Value;

            if (aMediaEndpoint.Value != null)
            {
                iSnapshotReader = CreateReader();
                iSessionController = CreateSessionController(iSnapshotReader, iMediaEndpoint);
                iSessionController.GenerateSnapshot();
            }
        }

        /// <summary>
        /// Resets InsertAvailable to false and raises the change before releasing the watcher and
        /// writer, so play actions are disabled while no room is bound.
        /// </summary>
        private void DisposeRoomStateWatchers()
        {
            iInsertAvailable = false;
            RaisePropertyChanged(() => InsertAvailable);

            if (iWatcherInsertAvailable != null)
            {
                iWatcherInsertAvailable.Dispose();
                iWatcherInsertAvailable = null;
            }

            if (iPlaylistWriter != null)
            {
                iPlaylistWriter.Dispose();
                iPlaylistWriter = null;
            }
        }

        /// <summary>
        /// Each room report drops the old writer state. The room reference is stored even when it
        /// is null, and a new writer and insert watcher are set up only for a room while the view
        /// model is not yet disposed.
        /// </summary>
        private void UpdateRoom(IModelRoom aModelRoom)
        {
            DisposeRoomStateWatchers();

            iRoom = aModelRoom.Room;

            if (aModelRoom.Room != null && !disposed)
            {
                iPlaylistWriter = Model.PlaylistWriterManager.GetWriter(aModelRoom.Room);
                iWatcherInsertAvailable = iPlaylistWriter.InsertAvailable.CreateWatcher(insertAvailable =>
                {
                    iInsertAvailable = insertAvailable;
                    RaisePropertyChanged(() => InsertAvailable);
                });
            }
        }

        /// <summary>
        /// Sends the selection to AddToViewModel as serialized datums together with this view's
        /// endpoint id, using an anonymous object for the navigation parameters.
        /// </summary>
        private void AddTo(IList<IMediaDatum> datums)
        {
            ShowViewModel<AddToViewModel>(new { aDatumsJson = Model.TagManager.SerializeDatums(datums), aMediaEndpointId = iMediaEndpointId });
            Model.Track("TrackAction", new Dictionary<String, String> { { "Action", "AddTo" } });
        }
        
    }
}
