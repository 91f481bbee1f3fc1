/*
 * View models for browsing a music library endpoint: tabbed containers whose tabs list or search
 * items by tag, plain browse views, and artist or composer pages that add a fetched biography and
 * image. A tabbed container builds one navigation-parameter object per tab. It stamps each with
 * the endpoint, a composite id and its own id as parent, then turns each into a list or search tab
 * view model. Each tab creates a session controller for its tag, plus the search text for search
 * tabs. Snapshot updates refresh the tab's Count and push the inverse of Loading into a TabLoaded
 * BehaviorSubject. The search container waits for the selected tile's search profile to become
 * available before loading tabs, and both search types watch for a new search so that results for
 * an older one stop updating counts and completion handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Peldevio.Kazoo.Info;
using CyreTro.Os.App;
using Kazoo.Core.Controllers;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    /// <summary>
    /// Browse view model that adds nothing to MediaEndpointBrowseViewModel.
    /// </summary>
    public class MyMusicAlbumViewModel : MediaEndpointBrowseViewModel
    {
        public MyMusicAlbumViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }

    public class MyMusicArtistGridViewModel : MyMusicArtistViewModel
    {
        public MyMusicArtistGridViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }

    public class MyMusicArtistListViewModel : MyMusicArtistViewModel
    {
        public MyMusicArtistListViewModel(IModel aModel)
            : base(aModel)
        {
        }

    }

    /// <summary>
    /// Biography page keyed by artist: only supplies the name that MyMusicBiographyViewModel looks
    /// up.
    /// </summary>
    public class MyMusicArtistViewModel : MyMusicBiographyViewModel
    {
        public MyMusicArtistViewModel(IModel aModel)
            : base(aModel)
        {
        }

        /// <summary>
        /// Reads iDatum's Artist tag, falling back to its container Title tag. Returns null when
        /// both are absent, which makes OnInitialised skip the biography lookup and only show
        /// artwork already on the datum.
        /// </summary>
        protected override string GetBiographyName(IMediaDatum aMediaDatum)
        {
            IMediaValue artist = iDatum[Model.TagManager.Audio.Artist];

            if (artist != null)
            {
                return artist.Value;
            }

            IMediaValue title = iDatum[Model.TagManager.Container.Title];

            if (title != null)
            {
                return title.Value;
            }

            return null;
        }
    }

    public class MyMusicArtworkViewModel : MediaEndpointBrowseViewModel
    {
        public MyMusicArtworkViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }

    /// <summary>
    /// Base for artist and composer pages. After initialisation it looks up a biography for the
    /// name a subclass returns and exposes its text and an image URI as bindable properties fed by
    /// two watchers.
    /// </summary>
    public abstract class MyMusicBiographyViewModel : MediaEndpointBrowseViewModel
    {
        public MyMusicBiographyViewModel(IModel aModel)
            : base(aModel)
        {
            // Both start as empty strings, so Description and ImageUri return a non-null value
            // before any watcher callback has run.
            iImageUri = string.Empty;
            iDescription = string.Empty;
        }

        /// <summary>
        /// Base disposal runs first. Then, once only because of the disposed flag, both watchers
        /// are disposed before the biography they were created from, and each field is nulled so a
        /// repeated call finds nothing left to dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    if (iDescriptionWatcher != null)
                    {
                        iDescriptionWatcher.Dispose();
                        iDescriptionWatcher = null;
                    }

                    if (iImageWatcher != null)
                    {
                        iImageWatcher.Dispose();
                        iImageWatcher = null;
                    }

                    if (iBiography != null)
                    {
                        iBiography.Dispose();
                        iBiography = null;
                    }
                }
            }
        }

        public string Description
        {
            get
            {
                return iDescription;
            }

            private set
            {
                // SetProperty stores the value and raises change notification for Description when
                // it differs from the current one.
                this.SetProperty(ref iDescription, value, "Description");
            }
        }

        public string ImageUri
        {
            get
            {
                return iImageUri;
            }

            private set
            {
                // Same pattern as Description; callers inside this class assign through here so
                // bindings hear about the new URI.
                this.SetProperty(ref iImageUri, value, "ImageUri");
            }
        }

        protected override void OnInitialised()
        {
            // Base initialisation runs first; iDatum is read only after it.
            base.OnInitialised();

            if (iDatum != null)
            {
                var localisedTextProvider = Mvx.Resolve<ILocalisedTextProvider>();
                // The info service instance is obtained with the model's watchable thread, its log
                // and the provider's current language.
                var kazooInfo = KazooInfoFactory.GetInstance(Model.WatchableThread, Model.Log, localisedTextProvider.Language);

                // A null name means there is nothing to look up; the else branch then only
                // reflects artwork already present on the datum.
                var biographyName = GetBiographyName(iDatum);

                if (biographyName != null)
                {
                    iBiography = kazooInfo.GetArtistBiography(GetBiographyName(iDatum));

                    // Callback for the biography: a null result clears Description, otherwise the
                    // text is stored with its anchor tags removed by RemoveLinks. The returned
                    // IDisposable is kept so Dispose can stop further callbacks.
                    iDescriptionWatcher = KazooInfoFactory.CreateWatcher<IBiography>(iBiography.Biography, delegate (IBiography result)
                    {
                        Description = result != null ? RemoveLinks(result.Text) : string.Empty;

                    });

                    // Artwork already on the datum takes priority over the fetched profile image.
                    // Otherwise the profile image URI is used and, if non-empty, written back to
                    // the datum as its Artwork tag, so the next callback on this datum takes the
                    // first branch.
                    iImageWatcher = KazooInfoFactory.CreateWatcher<IImage>(iBiography.ProfileImage, delegate (IImage result)
                    {
                        var container = iDatum[Model.TagManager.Container.Artwork];

                        if (container != null)
                        {
                            ImageUri = container.Value;
                        }
                        else
                        {
                            ImageUri = result != null ? result.Uri.ToString() : string.Empty;

                            // iImageUri is the backing field just assigned through ImageUri.
                            if (!String.IsNullOrEmpty(iImageUri))
                            {
                                (iDatum as MediaDatum).Add(Model.TagManager.Container.Artwork, iImageUri, false);
                            }
                        }
                    });
                }
                else
                {
                    // Without a name there is no biography, so the description stays empty and
                    // only existing datum artwork can supply an image.
                    Description = string.Empty;
                    var container = iDatum[Model.TagManager.Container.Artwork];
                    ImageUri = container != null ? container.Value : string.Empty;
                }
            }
        }

        /// <summary>
        /// Strips HTML anchor markup but keeps the link text. It repeatedly finds the first "&lt;a
        /// href=", cuts through the next "&gt;", then removes every "&lt;/a&gt;". Example: "See
        /// &lt;a href=\"/x\"&gt;Bio&lt;/a&gt; now" becomes "See Bio now". The loop stops when no
        /// opening tag remains or one has no closing "&gt;", leaving that tail as it is.
        /// </summary>
        string RemoveLinks(string aText)
        {
            var result = aText;
            var start = 0;
            while (true)
            {
                // Searching from the start each time works because the previous match has already
                // been removed from result.
                start = result.IndexOf("<a href=");
                if (start == -1)
                {
                    break;
                }

                var end = result.IndexOf(">", start);
                if (end == -1)
                {
                    break;
                }

                // Replace removes every occurrence of this exact opening tag, not only the one
                // found, so repeated identical links go in one pass.
                result = result.Replace(result.Substring(start, end - start + 1), string.Empty);
            }

            // Closing tags are removed all at once after the loop, since they carry no attributes
            // to locate.
            result = result.Replace("</a>", string.Empty);
            return result;
        }

        /// <summary>
        /// Internal pass-through that exposes the private RemoveLinks, named for tests.
        /// </summary>
        internal string TestRemoveLinks(string aText)
        {
            return RemoveLinks(aText);
        }

        /// <summary>
        /// Returns the name to look up, or null to skip the biography lookup entirely.
        /// </summary>
        protected abstract string GetBiographyName(IMediaDatum aMediaDatum);

        /// <summary>
        /// Biography handle from the info service; disposed after the watchers that observe it.
        /// </summary>
        IArtistBiography iBiography;
        IDisposable iDescriptionWatcher;
        string iDescription;
        IDisposable iImageWatcher;
        string iImageUri;

        /// <summary>
        /// Guards Dispose so the teardown above runs once.
        /// </summary>
        bool disposed;
    }

    /// <summary>
    /// Biography page keyed by composer instead of artist.
    /// </summary>
    public class MyMusicComposerViewModel : MyMusicBiographyViewModel
    {
        public MyMusicComposerViewModel(IModel aModel)
            : base(aModel)
        {
        }

        /// <summary>
        /// Same fallback as the artist page but keyed by the Composer tag: Composer value, else
        /// container Title, else null.
        /// </summary>
        protected override string GetBiographyName(IMediaDatum aMediaDatum)
        {
            IMediaValue composer = iDatum[Model.TagManager.Audio.Composer];

            if (composer != null)
            {
                return composer.Value;
            }

            IMediaValue title = iDatum[Model.TagManager.Container.Title];

            if (title != null)
            {
                return title.Value;
            }

            return null;
        }
    }

    /// <summary>
    /// One tab of the library view. It lists the items for a single tag on an endpoint and reports
    /// its item count and load state to the tabbed container.
    /// </summary>
    public class MyMusicListViewModel : MediaEndpointViewModel<MediaEndpointTabbedNavigationParameters>, IMediaEndpointTabViewModel
    {
        public MyMusicListViewModel(IModel aModel)
            : base(aModel)
        {
            // BehaviorSubject starting at false: a subscriber immediately receives the latest load
            // state, which is false until the first snapshot update reports otherwise.
            iTabLoaded = new System.Reactive.Subjects.BehaviorSubject<bool>(false);
        }

        /// <summary>
        /// Item count of the current snapshot, or 0 before any snapshot exists; change notification
        /// for it is raised from UpdateSnapshot.
        /// </summary>
        public int Count
        {
            get
            {
                if (Snapshot != null)
                {
                    return Snapshot.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// An explicit title from the navigation parameters wins; otherwise the title is derived
        /// from the tag by DoLegacyTranslation. Virtual so MyPlaylistsListViewModel can supply a
        /// fixed title.
        /// </summary>
        public virtual string Title
        {
            get
            {
                if (!String.IsNullOrEmpty(iTitle))
                {
                    return iTitle;
                }

                //Legacy translation support.
                return DoLegacyTranslation();
            }
        }

        public string MediaEndpointId
        {
            get
            {
                return iMediaEndpointId;
            }
        }

        public ITag Tag
        {
            get
            {
                return iTag;
            }
        }

        public IObservable<bool> TabLoaded
        {
            get
            {
                return iTabLoaded;
            }
        }

        protected override void OnInitialised()
        {
            // Tag and title are taken from the parameters before base.OnInitialised runs;
            // CreateSessionController reads iTag.
            iTag = Model.TagManager[Parameters.TagId];
            iTitle = Parameters.Title;
            base.OnInitialised();
        }

        protected override SessionController CreateSessionController(IUpdateableSessionModel<IMediaDatum> aUpdatableSessionModel, IProxyMediaEndpoint aMediaEndpoint)
        {
            var c = Mvx.Resolve<ILocalisedTextProvider>();
            // List controller for this tab's tag, requesting content in the current UI language;
            // session errors are routed to SessionError.
            return new SessionListController(iId, aUpdatableSessionModel, aMediaEndpoint, iTag, new string[] { c.Language }, SessionError);
        }

        /// <summary>
        /// After the base applies the new snapshot, Count is re-announced and TabLoaded receives
        /// true once Loading is false.
        /// </summary>
        protected override void UpdateSnapshot(VirtualSnapshot<IMediaDatum> aSnapshot, IEnumerable<uint> aAlphaMap)
        {
            base.UpdateSnapshot(aSnapshot, aAlphaMap);

            RaisePropertyChanged(() => Count);

            iTabLoaded.OnNext(!Loading);
        }

        /// <summary>
        /// Selection is stored on the navigation parameters, so it is kept together with them
        /// rather than in this view model.
        /// </summary>
        public bool TabSelected
        {
            get
            {
                return Parameters.Selected;
            }

            set
            {
                Parameters.Selected = value;
            }
        }

        /// <summary>
        /// Base disposal first, then the TabLoaded subject is disposed once, guarded by the
        /// disposed flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    iTabLoaded.Dispose();
                }
            }
        }

        public override bool IsRoot
        {
            get
            {
                return true;
            }
        }


        #region Legacy Translation

        /// <summary>
        /// Localisation keys for tab titles; DoLegacyTranslation passes several of them to
        /// ILocalisedTextProvider.Text together with an English default.
        /// </summary>
        private const string kDiscoverTab = "tab_discover";
        private const string kPurchasedTab = "tab_purchased";

        private const string kMyQobuzTab = "tab_my_qobuz";
        private const string kMyLorvoNorTab = "tab_my_lorvonor";

        private const string kWhatsNewTab = "tab_whatsnew";
        private const string kTidalRisingTab = "tab_tidal_rising";

        private const string kGenresTab = "tab_genres";
        private const string kPlaylistsTab = "tab_playlists";

        private const string kMyTidalTab = "tab_my_tidal";
        private const string kAlbumsTab = "tab_albums";
        private const string kArtistsTab = "tab_artists";
        private const string kClassicalTab = "tab_classical";
        private const string kAllTracksTab = "tab_all_tracks";

        private const string kiTunesAlbumsTab = "tab_albums";
        private const string kBooksTab = "tab_books";
        private const string kPodcastsTab = "tab_podcasts";

        private const string kCategoriesTab = "tab_categories";

        /// <summary>
        /// Maps the tab's tag to a localisation key and English default, then asks the provider for
        /// the text. Genre, Album, Artist, Composer, Playlist, Tracks, Book and Podcast are
        /// recognised, and Composer maps to the "Classical" key. Example: a tab for the Genre tag
        /// returns the provider's text for "tab_genres", with "Genres" as the default. Any other
        /// tag leaves the initial key pair in place.
        /// </summary>
        private string DoLegacyTranslation()
        {
            var key = Tuple.Create(String.Empty, String.Empty);

            if (iTag.Id == Model.TagManager.Audio.Genre.Id)
            {
                key = Tuple.Create(kGenresTab, "Genres");
            }
            else if (iTag.Id == Model.TagManager.Audio.Album.Id)
            {
                key = Tuple.Create(kAlbumsTab, "Albums");
            }
            else if (iTag.Id == Model.TagManager.Audio.Artist.Id)
            {
                key = Tuple.Create(kArtistsTab, "Artists");
            }
            else if (iTag.Id == Model.TagManager.Audio.Composer.Id)
            {
                key = Tuple.Create(kClassicalTab, "Classical");
            }
            else if (iTag.Id == Model.TagManager.Audio.Playlist.Id)
            {
                key = Tuple.Create(kPlaylistsTab, "Playlists");
            }
            else if (iTag.Id == Model.TagManager.Audio.Tracks.Id)
            {
                key = Tuple.Create(kAllTracksTab, "Tracks");
            }
            else if (iTag.Id == Model.TagManager.Audio.Book.Id)
            {
                key = Tuple.Create(kBooksTab, "Books");
            }
            else if (iTag.Id == Model.TagManager.Audio.Podcast.Id)
            {
                key = Tuple.Create(kPodcastsTab, "Podcasts");
            }

            var c = Mvx.Resolve<ILocalisedTextProvider>();
            return c.Text(key.Item1, key.Item2);
        }


        #endregion

        /// <summary>
        /// Tag this tab lists, resolved from Parameters.TagId in OnInitialised.
        /// </summary>
        ITag iTag;
        string iTitle;
        readonly System.Reactive.Subjects.BehaviorSubject<bool> iTabLoaded;
        bool disposed;
    }

    /// <summary>
    /// Search results container. It waits for the selected tile's search profile, then builds one
    /// search tab per profile tab, and shows a no-results view when loading finishes with no tabs
    /// for the current search.
    /// </summary>
    public class MyMusicSearchTabbedViewModel : TabbedViewModelBase<MediaEndpointSearchTabbedNavigationParameters>
    {
        public MyMusicSearchTabbedViewModel(IModel aModel)
            : base(aModel)
        {
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Drops a subscription left from an earlier initialisation before replacing it, so the
            // old pipeline stops feeding iCurrentSearchProfile.
            if(iTileSearchProfileSubscription != null)
            {
                iTileSearchProfileSubscription.Dispose();
            }

            // Each set of enabled tiles is reduced to the tile whose Id matches Parameters.TileId,
            // and SingleOrDefault throws if several match. OfType keeps only browsable tiles and
            // drops nulls. Each tile's SearchProfile becomes an inner observable, and Switch
            // follows only the latest tile's profile stream.
            iTileSearchProfileSubscription = Model.Tiles.EnabledTiles
                .ToObservable()
                .Select(tiles =>
                    tiles.SingleOrDefault(t => t.Id == Parameters.TileId))
                .OfType<IBrowsableTile>()
                .Select(tile =>
                {
                    if (tile == null)
                    {
                        return Observable.Empty<ISearchProfile>();
                    }
                    
                    return tile
                        .SearchProfile
                        .ToObservable();
                })
                .Switch()
                .Subscribe(p =>
                {
                    // Every profile update is remembered for OnCreateTabs, but tabs load only the
                    // first time a profile is available; iLoaded blocks later loads from this
                    // subscription.
                    iCurrentSearchProfile = p;
                    
                    //initial load of tabs when the tile's search profile becomes available
                    if(!iLoaded && p.Available)
                    {
                        iLoaded = true;
                        LoadTabs();
                    }
                });

            // Any new search marks this container stale. The flag is not cleared anywhere in this
            // class, so once set, OnCreateTabs yields no tabs and OnLoadCompleted does nothing
            // further.
            iWhenSearchChangesSubscription = Model.Search.WhenSearchChanges.Subscribe(_ => iSearchHasChanged = true);
        }

        protected override void OnLoadCompleted()
        {
            base.OnLoadCompleted();
            
            //kazoo only: if a new search has been issued then loading has been abandoned
            //because we either load complete here or on search change we must ensure
            //that results are empty
            if(!iSearchHasChanged)
            {
                // Loading finished for the current search with no tabs, so the no-results view is
                // shown instead.
                if(!Tabs.Any())
                {
                    this.ShowViewModel<NoSearchResultsViewModel, NavigationParameters>(new NavigationParameters());
                }

                // The searching state is cleared only when this container completes for the
                // current search; a newer search keeps it.
                Model.Search.SetSearching(false);
            }
        }

        public override bool IsRoot
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds tab parameters from the current profile only when it is available and the search
        /// has not changed; otherwise the result is empty. Each tab id joins the parent id and tag
        /// id, so parent "s1" with tag 7 gives "s1.7". Search text, endpoint and tile are copied
        /// from this container's parameters, while title and view hint come from the profile tab.
        /// </summary>
        protected override IEnumerable<ITabViewModel> OnCreateTabs()
        {
            IEnumerable<MediaEndpointSearchTabbedNavigationParameters> tabParams = Enumerable.Empty<MediaEndpointSearchTabbedNavigationParameters>();

            if (iCurrentSearchProfile != null
                && iCurrentSearchProfile.Available
                && !iSearchHasChanged)
            {
                tabParams =
                    iCurrentSearchProfile.Tabs.Select(t => 
                        new MediaEndpointSearchTabbedNavigationParameters
                        {
                            Id = String.Format("{0}.{1}", Parameters.Id, t.Tag.Id),
                            ParentId = Parameters.Id,
                            Search = Parameters.Search,
                            MediaEndpointId = Parameters.MediaEndpointId,
                            MediaEndpointType = Parameters.MediaEndpointType,
                            PresentationHintSimpleView = t.PresentationHintSimpleView,
                            TagId = t.Tag.Id,
                            TileId = Parameters.TileId,
                            Title = t.Title
                        });
            }
            
            // Select is deferred, so CreateTabViewModel runs when the result is enumerated, and
            // again on each enumeration.
            var viewModels = tabParams.Select(CreateTabViewModel);
            
            return viewModels;
        }

        /// <summary>
        /// Virtual factory for a search tab; the default wraps the parameters in a
        /// MyMusicSearchViewModel.
        /// </summary>
        protected virtual ISearchTabViewModel CreateTabViewModel(MediaEndpointSearchTabbedNavigationParameters aParameters)
        {
            var vm = new MyMusicSearchViewModel
                         (Model)
                         {
                             Parameters = aParameters,
                         } ;
            
            return vm;
        }

        public override bool ShouldShowLoadedTab(ITabViewModel aTab)
        {
            // Loaded tabs are shown only when they have results; the tab is cast to
            // ISearchTabViewModel, the type CreateTabViewModel returns.
            return !(aTab as ISearchTabViewModel).IsEmpty;
        }

        /// <summary>
        /// Base disposal first, then both subscriptions are disposed and nulled once, guarded by
        /// the disposed flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(disposing)
            {
                if(!disposed)
                {
                    disposed = true;

                    if(iTileSearchProfileSubscription != null)
                    {
                        iTileSearchProfileSubscription.Dispose();
                        iTileSearchProfileSubscription = null;
                    }

                    if(iWhenSearchChangesSubscription != null)
                    {
                        iWhenSearchChangesSubscription.Dispose();
                        iWhenSearchChangesSubscription = null;
                    }
                }
            }
        }

        //these need to consider thread safety once the tile's search profile changes -> calls
        //to reload tabs ...
        private ISearchProfile iCurrentSearchProfile;
        private IDisposable iTileSearchProfileSubscription;
        private IDisposable iWhenSearchChangesSubscription;
        /// <summary>
        /// Set by the first available profile; keeps LoadTabs from running again on later profile
        /// updates.
        /// </summary>
        private bool iLoaded;
        //kazoo ui only
        private bool iSearchHasChanged = false;

        private bool disposed;
    }

    /// <summary>
    /// One search results tab. It runs a search controller for a tag and the search text, and
    /// reports its result count and load state until a newer search starts.
    /// </summary>
    public class MyMusicSearchViewModel : MediaEndpointViewModel<MediaEndpointSearchTabbedNavigationParameters>, ISearchTabViewModel
    {
        public MyMusicSearchViewModel(IModel aModel)
            : base(aModel)
        {
            iTabLoaded = new System.Reactive.Subjects.BehaviorSubject<bool>(false);
        }

        public bool PresentationHintSimpleView
        {
            get
            {
                return iPresentationHintSimpleView;
            }
        }

        public override bool IsRoot
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Localised tab title chosen by endpoint type first, then by tag. Device endpoints always
        /// read "Search Results". Artist tabs use the stations-showing-artists key on the server
        /// endpoint type checked below and "Artists" elsewhere. Track and Title share "Tracks",
        /// Album and AlbumTitle share "Albums", and unmatched tags fall back to "Search Results".
        /// </summary>
        public string Title
        {
            get
            {
                var localisedTextProvider = Mvx.Resolve<ILocalisedTextProvider>();
                
                var tagManager = Model.TagManager;
                
                var key = Tuple.Create(String.Empty, String.Empty);

                if(Parameters.MediaEndpointType == MediaEndpointType.Device)
                {
                    key = Tuple.Create(kSearchResults, "Search Results");
                }
                else if(iTag.Id == tagManager.Audio.Artist.Id)
                {
                    if(Parameters.MediaEndpointType == MediaEndpointType.KazooServer)
                    {
                        key = Tuple.Create(kStationShowingArtistsTab, "Stations Showing Artists");
                    }
                    else
                    {
                        key = Tuple.Create(kArtistsTab, "Artists");
                    }
                }
                else if(iTag.Id == tagManager.Audio.Track.Id
                    || iTag.Id == tagManager.Audio.Title.Id)
                {
                    key = Tuple.Create(kTracksTab, "Tracks");
                }
                else if(iTag.Id == tagManager.Audio.Album.Id
                    || iTag.Id == tagManager.Audio.AlbumTitle.Id)
                {
                    key = Tuple.Create(kAlbumsTab, "Albums");
                }
                else if(iTag.Id == tagManager.Playlist.Playlist.Id)
                {
                    key = Tuple.Create(kPlaylistsTab, "Playlists");
                }
                else if(iTag.Id == tagManager.Radio.Station.Id)
                {
                    key = Tuple.Create(kStationsTab, "Stations");
                }
                else if(iTag.Id == tagManager.Radio.Show.Id)
                {
                    key = Tuple.Create(kShowsTab, "Shows");
                }
                else if(iTag.Id == tagManager.Audio.Composer.Id)
                {
                    key = Tuple.Create(kClassicalTab, "Classical");
                }
                else
                {
                    key = Tuple.Create(kSearchResults, "Search Results");
                }

                return localisedTextProvider.Text(key.Item1, key.Item2);
            }
        }

        public ITag Tag
        {
            get
            {
                return iTag;
            }
        }

        public string MediaEndpointId
        {
            get
            {
                return iMediaEndpointId;
            }
        }

        public int Count
        {
            get
            {
                return iCount;
            }

            // The setter always raises change notification; UpdateSnapshot calls it only when the
            // count actually differs.
            private set
            {
                iCount = value;

                RaisePropertyChanged(() => Count);
            }
        }

        public IObservable<bool> TabLoaded
        {
            get
            {
                return iTabLoaded;
            }
        }

        protected override void OnInitialised()
        {
            // Tag, view hint and search text are copied from the parameters, and the search-change
            // subscription is in place, before base.OnInitialised runs; CreateSessionController
            // reads iTag and iSearch.
            iTag = Model.TagManager[Parameters.TagId];
            iPresentationHintSimpleView = Parameters.PresentationHintSimpleView;
            iSearch = Parameters.Search;
            
            // Set by any new search. Once set, this tab stops updating Count and TabLoaded, so
            // snapshots that arrive afterwards for the old search are ignored.
            iWhenSearchChangesSubscription = Model.Search.WhenSearchChanges.Subscribe(_ => iSearchChanged = true);
            
            base.OnInitialised();
        }

        protected override SessionController CreateSessionController(IUpdateableSessionModel<IMediaDatum> aUpdatableSessionModel, IProxyMediaEndpoint aMediaEndpoint)
        {
            var c = Mvx.Resolve<ILocalisedTextProvider>();
            // Search controller for this tab's tag and the search text captured at initialisation,
            // in the current UI language; errors go to SessionError.
            return new SessionSearchController(iId, aUpdatableSessionModel, aMediaEndpoint, iTag, iSearch, new string[] { c.Language }, SessionError);
        }

        /// <summary>
        /// The base always applies the snapshot. After a newer search, nothing else happens here.
        /// Otherwise a null snapshot counts as 0, Count is assigned only when it differs, avoiding
        /// redundant notifications, and TabLoaded receives true once Loading is false.
        /// </summary>
        protected override void UpdateSnapshot(VirtualSnapshot<IMediaDatum> aSnapshot, IEnumerable<uint> aAlphaMap)
        {
            base.UpdateSnapshot(aSnapshot, aAlphaMap);

            //Kazoo UI specific: not super thread safe, but in practice should be ok because a new search will cause
            //a new controller to be created. This should be changed to not rely on snapshot though ...
            if (!iSearchChanged)
            {
                var count = 0;

                if (aSnapshot != null)
                {
                    count = aSnapshot.Count;
                }
                else
                {
                    count = 0;
                }

                if (count != Count)
                {
                    Count = count;
                }

                iTabLoaded.OnNext(!Loading);
            }
        }

        public bool TabSelected
        {
            get
            {
                return Parameters.Selected;
            }

            set
            {
                // Selection is kept on the navigation parameters, as in the list tab.
                Parameters.Selected = value;
            }
        }

        /// <summary>
        /// Base disposal first, then the TabLoaded subject and the search-change subscription are
        /// disposed once, guarded by the disposed flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    iTabLoaded.Dispose();

                    if(iWhenSearchChangesSubscription != null)
                    {
                        iWhenSearchChangesSubscription.Dispose();
                        iWhenSearchChangesSubscription = null;
                    }
                }
            }
        }

        #region Legacy Translation

        /// <summary>
        /// Localisation keys that Title passes to the provider, each with an English default.
        /// </summary>
        private const string kPlaylistsTab = "tab_playlists";
        private const string kStationsTab = "tab_stations";
        private const string kShowsTab = "tab_shows";
        private const string kStationShowingArtistsTab = "tab_stations_showing_artists";
        private const string kAlbumsTab = "tab_albums";
        private const string kArtistsTab = "tab_artists";
        private const string kTracksTab = "tab_tracks";
        private const string kClassicalTab = "tab_classical";
        private const string kSearchResults = "tab_search_results";

        #endregion


        ITag iTag;
        /// <summary>
        /// Search text copied from the parameters at initialisation and handed to the controller.
        /// </summary>
        string iSearch;
        int iCount;
        readonly System.Reactive.Subjects.BehaviorSubject<bool> iTabLoaded;
        private bool iPresentationHintSimpleView;

        private IDisposable iWhenSearchChangesSubscription;

        //kazoo only
        private bool iSearchChanged = false;

        private bool disposed;
    }

    /// <summary>
    /// Root library view that builds one MyMusicListViewModel tab per tag. It prefers tab
    /// definitions supplied by the endpoint and otherwise uses a fixed set per endpoint type.
    /// </summary>
    public class MyMusicTabbedViewModel : TabbedViewModelBase<MediaEndpointNavigationParameters>
    {
        private const string kAlbumsTab = "tab_albums";
        private const string kArtistsTab = "tab_artists";
        private const string kGenresTab = "tab_genres";
        private const string kClassicalTab = "tab_classical";
        private const string kPlaylistsTab = "tab_playlists";
        private const string kAllTracksTab = "tab_all_tracks";
        private const string kiTunesAlbumsTab = "tab_albums";
        private const string kBooksTab = "tab_books";
        private const string kPodcastsTab = "tab_podcasts";

        public MyMusicTabbedViewModel(IModel aModel)
            : base(aModel)
        {
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            // Tabs load as soon as initialisation finishes; unlike the search container, nothing
            // has to arrive first.
            LoadTabs();
        }

        protected override IEnumerable<ITabViewModel> OnCreateTabs()
        {
            List<MediaEndpointTabbedNavigationParameters> tabs = null;

            //Preffered override an endpoint defined tabs.
            if (Parameters.TabContent != null && Parameters.TabContent.Count() > 0)
            {
                // Endpoint-defined tabs are parsed into parameter objects carrying only title and
                // tag id; a null result falls through to the legacy set below.
                tabs = this.ParseTabParamsFromEndpoint<MediaEndpointTabbedNavigationParameters>(Parameters.TabContent, (title, tagid) => new MediaEndpointTabbedNavigationParameters { Title = title, TagId = tagid });
            }

            if (tabs == null)
            {
                // Legacy tabs carry no title, so MyMusicListViewModel.Title later falls back to
                // its tag-based translation.
                tabs = GenerateLegacyParams();
            }

            // Every tab, endpoint-defined or legacy, gets the endpoint id and type, the composite
            // id "<parent id>.<tag id>" and this view's id as parent. Example: parent "lib" with
            // tag 3 gives "lib.3".
            foreach (var param in tabs)
            {
                param.MediaEndpointId = Parameters.MediaEndpointId;
                param.Id = String.Format("{0}.{1}", Parameters.Id, param.TagId);
                param.ParentId = Parameters.Id;
                param.MediaEndpointType = Parameters.MediaEndpointType;
            }

            // Deferred projection: list tab view models are created when the result is enumerated,
            // and anew on each enumeration.
            var tabViewModels = tabs.Select(p => new MyMusicListViewModel(Model) { Parameters = p });

            return tabViewModels;
        }

        public override bool IsRoot
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fixed tab sets per endpoint type. The first case lists eight tags, adding playlists,
        /// tracks, books and podcasts to the core four. Server and UPnP endpoints get only album,
        /// artist, genre and composer.
        /// </summary>
        List<MediaEndpointTabbedNavigationParameters> GenerateLegacyParams()
        {
            List<MediaEndpointTabbedNavigationParameters> tabs = null;

            var localisedTextProvider = Mvx.Resolve<ILocalisedTextProvider>();

            switch (Parameters.MediaEndpointType)
            {
                case MediaEndpointType.Itunes:
                {
                    tabs = new List<MediaEndpointTabbedNavigationParameters>
                        {
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Album.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Artist.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Genre.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Composer.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Playlist.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Tracks.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Book.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Podcast.Id }
                        };

                    break;
                }

                case MediaEndpointType.KazooServer:
                case MediaEndpointType.UPnP:
                {
                    tabs = new List<MediaEndpointTabbedNavigationParameters>
                        {
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Album.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Artist.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Genre.Id },
                            new MediaEndpointTabbedNavigationParameters { TagId = Model.TagManager.Audio.Composer.Id }
                        };

                    break;
                }

                default:
                {
                    //Shouldn't get here!
                    Do.Assert(false);
                    break;
                }
            }

            return tabs;
        }
    }

    public class MyMusicTrackViewModel : MediaEndpointBrowseViewModel
    {
        public MyMusicTrackViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }

    public class MyMusicViewModel : MediaEndpointBrowseViewModel
    {
        public MyMusicViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }

    /// <summary>
    /// Playlist tab: a list tab with a fixed localised title that does not reselect the first item
    /// when the snapshot changes.
    /// </summary>
    public class MyPlaylistsListViewModel : MyMusicListViewModel
    {
        public MyPlaylistsListViewModel(IModel aModel)
            : base(aModel)
        {
        }

        protected override bool ShouldReselectFirstItemOnSnapshotChange
        {
            get
            {
                return false;
            }
        }

        public override string Title
        {
            get
            {
                // Ignores both the parameter title and the tag-based translation, always using the
                // playlists key with "My Playlists" as default.
                return Mvx.Resolve<ILocalisedTextProvider>().Text(kMyPlaylistsLocalisationKey, "My Playlists");
            }
        }

        private static String kMyPlaylistsLocalisationKey = "tile_my_playlists";
    }

    public class MyPlaylistsViewModel : MediaEndpointBrowseViewModel
    {
        public MyPlaylistsViewModel(IModel aModel)
            : base(aModel)
        {
        }
    }
}
