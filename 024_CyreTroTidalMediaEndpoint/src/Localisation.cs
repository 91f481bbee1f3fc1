/*
 * Holds the display strings for the Tidal endpoint's tabs and list headings, supplied once through
 * the constructor and read back through the ILocalisation properties. Each value is stored exactly
 * as given, with no null or empty check, so whatever the caller passes is what readers of the
 * properties get. Only the constructor assigns the properties and their setters are private, so an
 * instance does not change after it is built.
 */
namespace CyreTro.Tidal.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        /// <summary>
        /// All twenty-five parameters are strings, so only their position ties a value to its
        /// property; swapping two arguments at a call site still compiles and puts the wrong label
        /// on a tab or heading.
        /// </summary>
        public Localisation(
            string aArtistTab, 
            string aAlbumTab, 
            string aPlaylistTab, 
            string aTrackTab, 
            string aMyArtists, 
            string aMyAlbums, 
            string aMyPlaylists, 
            string aMyTracks, 
            string aUserPlaylists, 
            string aNewAlbums, 
            string aNewPlaylists, 
            string aNewTracks, 
            string aRecommendedAlbums, 
            string aRecommendedPlaylists, 
            string aRecommendedTracks, 
            string aLocalAlbums, 
            string aLocalPlaylists, 
            string aLocalTracks, 
            string aTopAlbums, 
            string aTopTracks, 
            string aExclusivePlaylists,
            string aWhatsNewTab,
            string aTidalRisingTab,
            string aGenreTab,
            string aMyTidalTab)
        {
            ArtistTab = aArtistTab;
            AlbumTab = aAlbumTab;
            PlaylistTab = aPlaylistTab;
            TrackTab = aTrackTab;
            // The aMy* parameters are stored in the Favourite* properties; the names differ but
            // the order is the same: artists, albums, playlists, tracks.
            FavouriteArtists = aMyArtists;
            FavouriteAlbums = aMyAlbums;
            FavouritePlaylists = aMyPlaylists;
            FavouriteTracks = aMyTracks;
            UserPlaylists = aUserPlaylists;
            NewAlbums = aNewAlbums;
            NewPlaylists = aNewPlaylists;
            NewTracks = aNewTracks;
            RecommendedAlbums = aRecommendedAlbums;
            RecommendedPlaylists = aRecommendedPlaylists;
            RecommendedTracks = aRecommendedTracks;
            LocalAlbums = aLocalAlbums;
            LocalPlaylists = aLocalPlaylists;
            LocalTracks = aLocalTracks;
            TopAlbums = aTopAlbums;
            TopTracks = aTopTracks;
            ExclusivePlaylists = aExclusivePlaylists;
            WhatsNewTab = aWhatsNewTab;
            TidalRisingTab = aTidalRisingTab;
            GenreTab = aGenreTab;
            MyTidalTab = aMyTidalTab;
        }
        /// <summary>
        /// Each property returns exactly the string passed to the matching constructor parameter,
        /// including null if null was passed.
        /// </summary>
        public string ArtistTab { get; private set; }
        public string AlbumTab { get; private set; }
        public string PlaylistTab { get; private set; }
        public string TrackTab { get; private set; }
        public string FavouriteArtists { get; private set; }
        public string FavouriteAlbums { get; private set; }
        public string FavouritePlaylists { get; private set; }
        public string FavouriteTracks { get; private set; }
        public string UserPlaylists { get; private set; }
        public string NewAlbums { get; private set; }
        public string NewPlaylists { get; private set; }
        public string NewTracks { get; private set; }
        public string RecommendedAlbums { get; private set; }
        public string RecommendedPlaylists { get; private set; }
        public string RecommendedTracks { get; private set; }
        public string LocalAlbums { get; private set; }
        public string LocalPlaylists { get; private set; }
        public string LocalTracks { get; private set; }
        public string TopAlbums { get; private set; }
        public string TopTracks { get; private set; }
        public string ExclusivePlaylists { get; private set; }
        public string WhatsNewTab { get; private set; }
        public string TidalRisingTab { get; private set; }
        public string GenreTab { get; private set; }
        public string MyTidalTab { get; private set; }
    }
}
