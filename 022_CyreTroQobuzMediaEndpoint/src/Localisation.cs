/*
 * Holds a fixed set of display labels for the media endpoint's browse tabs and favourite,
 * purchased and discovery sections, and exposes each one through a read-only property of
 * ILocalisation. Every value is supplied once to the constructor and cannot change afterwards, so
 * one instance can be shared by every reader.
 */
namespace CyreTro.Qobuz.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        /// <summary>
        /// All twenty-four parameters are plain strings, so passing two of them in the wrong order
        /// still compiles and shows the wrong label. Callers must follow this parameter order, not
        /// the order in which the properties are declared below. For example, aGenreTab is the
        /// fifteenth parameter, but GenreTab is declared near the end. No argument is checked, so a
        /// null is stored and returned as it is.
        /// </summary>
        public Localisation(string aArtistTab, string aAlbumTab, string aPlaylistTab, string aTrackTab,
            string aFavourites, string aMyArtists, string aMyAlbums, string aMyPlaylists, string aMyTracks,
            string aPurchased, string aPurchasedAlbums, string aPurchasedTracks, string aUserPlaylists, 
            string aDiscoverTab, string aGenreTab, string aNewReleases, string aQobuzPlaylists, string aMostStreamed, string aBestSellers, string aQobuzPicks, string aPressAwards,
            string aMyQobuzTab, string aTrending, string aTopAlbums)
        {
            ArtistTab = aArtistTab;
            AlbumTab = aAlbumTab;
            PlaylistTab = aPlaylistTab;
            TrackTab = aTrackTab;
            Favourites = aFavourites;
            // The aMy* arguments are stored under the Favourite* property names. For example,
            // aMyArtists becomes FavouriteArtists.
            FavouriteArtists = aMyArtists;
            FavouriteAlbums = aMyAlbums;
            FavouritePlaylists = aMyPlaylists;
            FavouriteTracks = aMyTracks;
            Purchased = aPurchased;
            PurchasedAlbums = aPurchasedAlbums;
            PurchasedTracks = aPurchasedTracks;
            UserPlaylists = aUserPlaylists;
            DiscoverTab = aDiscoverTab;
            GenreTab = aGenreTab;
            NewReleases = aNewReleases;
            QobuzPlaylists = aQobuzPlaylists;
            MostStreamed = aMostStreamed;
            BestSellers = aBestSellers;
            QobuzPicks = aQobuzPicks;
            PressAwards = aPressAwards;
            MyQobuzTab = aMyQobuzTab;
            Trending = aTrending;
            TopAlbums = aTopAlbums;
        }

        /// <summary>
        /// These are get-only auto-properties, so the constructor assignments above are the only
        /// place they are set.
        /// </summary>
        public string ArtistTab { get; }
        public string AlbumTab { get; }
        public string PlaylistTab { get; }
        public string TrackTab { get; }
        public string Favourites { get; }
        public string FavouriteArtists { get; }
        public string FavouriteAlbums { get; }
        public string FavouritePlaylists { get; }
        public string FavouriteTracks { get; }
        public string Purchased { get; }
        public string PurchasedAlbums { get; }
        public string PurchasedTracks { get; }
        public string UserPlaylists { get; }
        public string DiscoverTab { get; }
        public string NewReleases { get; }
        public string QobuzPlaylists { get; }
        public string MostStreamed { get; }
        public string BestSellers { get; }
        public string QobuzPicks { get; }
        public string PressAwards { get; }
        public string MyQobuzTab { get; }
        public string GenreTab { get; }
        public string Trending { get; }
        public string TopAlbums { get; }
    }
}
