/*
 * Defines the search profiles for each music source: an endpoint id, an availability flag, an
 * AppendWildcard flag and an ordered list of tabs. Each tab pairs a localised title with the tag
 * it searches and a simple-view presentation hint. Subclasses fill their tabs in their
 * constructors through SearchProfile's protected Add, so the order of the Add calls is the tab
 * order.
 */
using System.Collections.Generic;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// Describes one tab: its title, the tag it searches and the simple-view hint, all set only in
    /// the constructor.
    /// </summary>
    class SearchTabProfile : ISearchTabProfile
    {
        public SearchTabProfile(string aTitle, ITag aTag, bool aPresentationHintSimpleView)
        {
            Title = aTitle;
            Tag = aTag;
            PresentationHintSimpleView = aPresentationHintSimpleView;
        }
        public string Title { get; private set;}
        public ITag Tag { get; private set; }

        public bool PresentationHintSimpleView { get; private set; }
    }

    class TidalSearchProfile : SearchProfile
    {
        /// <summary>
        /// Endpoint id "tidal", no wildcard; tabs run Artists, Tracks, Albums, Playlists.
        /// </summary>
        public TidalSearchProfile(IWatchableThread aThread, ITagManager aTagManager, bool aAvailable) : base(aThread, "tidal", aAvailable, false)
        {
            const string kAlbumsTab = "tab_albums";
            const string kArtistsTab = "tab_artists";
            const string kTracksTab = "tab_tracks";
            const string kPlaylistsTab = "tab_playlists";

            // Each title is looked up by key from the localised text provider, with English text
            // passed alongside.
            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();
                
            Add(new SearchTabProfile(textProvider.Text(kArtistsTab, "Artists"), aTagManager.Audio.Artist, false));
            Add(new SearchTabProfile(textProvider.Text(kTracksTab, "Tracks"), aTagManager.Audio.Track, false));
            Add(new SearchTabProfile(textProvider.Text(kAlbumsTab, "Albums"), aTagManager.Audio.Album, false));
            Add(new SearchTabProfile(textProvider.Text(kPlaylistsTab, "Playlists"), aTagManager.Playlist.Playlist, false));
        }
    }

    class QobuzSearchProfile : SearchProfile
    {
        public QobuzSearchProfile(IWatchableThread aThread, ITagManager aTagManager, bool aAvailable) : base(aThread, "qobuz", aAvailable, false)
        {
            const string kAlbumsTab = "tab_albums";
            const string kArtistsTab = "tab_artists";
            const string kTracksTab = "tab_tracks";
            const string kPlaylistsTab = "tab_playlists";

            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();

                Add(new SearchTabProfile(textProvider.Text(kArtistsTab, "Artists"), aTagManager.Audio.Artist, false));
            Add(new SearchTabProfile(textProvider.Text(kTracksTab, "Tracks"), aTagManager.Audio.Track, false));
            Add(new SearchTabProfile(textProvider.Text(kAlbumsTab, "Albums"), aTagManager.Audio.Album, false));
            Add(new SearchTabProfile(textProvider.Text(kPlaylistsTab, "Playlists"), aTagManager.Playlist.Playlist, false));
        }
    }

    class TuneInSearchProfile : SearchProfile
    {
        public TuneInSearchProfile(IWatchableThread aThread, ITagManager aTagManager, bool aAvailable) : base(aThread, "tunein", aAvailable, false)
        {
            const string kStationsTab = "tab_stations";
            const string kShowsTab = "tab_shows";
            const string kStationShowingArtistsTab = "tab_stations_showing_artists";

            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();

            Add(new SearchTabProfile(textProvider.Text(kStationsTab, "Stations"), aTagManager.Radio.Station, false));
            Add(new SearchTabProfile(textProvider.Text(kShowsTab, "Shows"), aTagManager.Radio.Show, false));
            // This third tab searches with the audio Artist tag rather than a radio tag.
            Add(new SearchTabProfile(textProvider.Text(kStationShowingArtistsTab, "Stations showing artists"), aTagManager.Audio.Artist, false));
        }
    }
    
    class DeezerSearchProfile : SearchProfile
    {
        public DeezerSearchProfile(IWatchableThread thread, ITagManager tagManager, bool available) : base(thread, "deezer.com", available, false)
        {
            const string kAlbumsTab = "tab_albums";
            const string kArtistsTab = "tab_artists";
            const string kTracksTab = "tab_tracks";
            const string kPlaylistsTab = "tab_playlists";

            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();

            // Albums comes first here, and only the Artists tab is built with the simple-view hint
            // set.
            Add(new SearchTabProfile(textProvider.Text(kAlbumsTab, "Albums"), tagManager.Audio.Album, false));
            Add(new SearchTabProfile(textProvider.Text(kArtistsTab, "Artists"), tagManager.Audio.Artist, true));
            Add(new SearchTabProfile(textProvider.Text(kPlaylistsTab, "Playlists"), tagManager.Playlist.Playlist, false));
            Add(new SearchTabProfile(textProvider.Text(kTracksTab, "Tracks"), tagManager.Audio.Track, false));
        }
    }

    class RalvivelRadioSearchProfile : SearchProfile
    {
        /// <summary>
        /// Uses the same endpoint id as DeezerSearchProfile and offers a single Stations tab.
        /// </summary>
        public RalvivelRadioSearchProfile(IWatchableThread thread, ITagManager tagManager, bool available) : base(thread, "deezer.com", available, false)
        {
            const string kStationsTab = "tab_stations";

            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();

            Add(new SearchTabProfile(textProvider.Text(kStationsTab, "Stations"), tagManager.Radio.Station, false));
        }
    }

    class MyMusicSearchProfile : SearchProfile
    {
        /// <summary>
        /// Library profile: AppendWildcard is true, and every tab takes its simple-view hint from
        /// the caller. Tracks and Albums search the Title and AlbumTitle tags, and Classical
        /// searches Composer.
        /// </summary>
        public MyMusicSearchProfile(IWatchableThread aThread, ITagManager aTagManager, bool aAvailable, bool aPresentationHintSimpleView) : base(aThread, "music", aAvailable, true)
        {
            const string kAlbumsTab = "tab_albums";
            const string kArtistsTab = "tab_artists";
            const string kTracksTab = "tab_tracks";
            const string kClassicalTab = "tab_classical";

            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();

            Add(new SearchTabProfile(textProvider.Text(kArtistsTab, "Artists"), aTagManager.Audio.Artist, aPresentationHintSimpleView));
            Add(new SearchTabProfile(textProvider.Text(kClassicalTab, "Classical"), aTagManager.Audio.Composer, aPresentationHintSimpleView));
            Add(new SearchTabProfile(textProvider.Text(kTracksTab, "Tracks"), aTagManager.Audio.Title, aPresentationHintSimpleView));
            Add(new SearchTabProfile(textProvider.Text(kAlbumsTab, "Albums"), aTagManager.Audio.AlbumTitle, aPresentationHintSimpleView));
        }
    }
    class DeviceSearchProfile : SearchProfile
    {
        /// <summary>
        /// Shares the "music" endpoint id and wildcard setting with MyMusicSearchProfile but has
        /// one Search Results tab over the Title tag.
        /// </summary>
        public DeviceSearchProfile(IWatchableThread aThread, ITagManager aTagManager, bool aAvailable, bool aPresentationHintSimpleView) : base(aThread, "music", aAvailable, true)
        {
            const string kSearchResultsTab = "tab_search_results";

            var textProvider = Mvx.Resolve<ILocalisedTextProvider>();

            Add(new SearchTabProfile(textProvider.Text(kSearchResultsTab, "Search Results"), aTagManager.Audio.Title, aPresentationHintSimpleView));
        }
    }

    class UnavailableSearchProfile : SearchProfile
    {
        /// <summary>
        /// Used by ModelSearch when no tile is selected: empty endpoint id, unavailable, no
        /// wildcard and no tabs.
        /// </summary>
        public UnavailableSearchProfile(IWatchableThread aThread) : base(aThread, string.Empty, false, false)
        {
        }
    }

    /// <summary>
    /// Constructor values cannot change afterwards, and tabs can be added only from subclasses.
    /// </summary>
    abstract class SearchProfile : ISearchProfile
    {
        public SearchProfile(IWatchableThread aThread, string aEndpointId, bool aAvailable, bool appendWildcard)
        {
            iTabs = new List<ISearchTabProfile>();
            EndpointId = aEndpointId;
            Available = aAvailable;
            AppendWildcard = appendWildcard;
        }
        protected void Add(ISearchTabProfile aTab)
        {
            iTabs.Add(aTab);
        }
        public string EndpointId { get; private set; }
        public bool Available { get; private set; }

        public bool AppendWildcard { get; private set; }
        /// <summary>
        /// Returns the internal list itself, typed as IEnumerable, in insertion order.
        /// </summary>
        public IEnumerable<ISearchTabProfile> Tabs
        {
            get { return iTabs; }
        }

        private List<ISearchTabProfile> iTabs;
    }
}
