/*
 * Declares the read-only display strings that a localisation provider must supply. The strings are
 * grouped into favourites, tabs, purchases, discovery lists and the personal section.
 */
namespace CyreTro.Qobuz.MediaEndpoint
{
    public interface ILocalisation
    {
        string Favourites { get; }
        string FavouriteArtists { get; }
        string FavouriteAlbums { get; }
        string FavouritePlaylists { get; }
        string FavouriteTracks { get; }
        string GenreTab { get; }
        string UserPlaylists { get; }

        string ArtistTab { get; }
        string AlbumTab { get; }
        string PlaylistTab { get; }
        string TrackTab { get; }
        string Purchased { get; }
        string PurchasedAlbums { get; }
        string PurchasedTracks { get; }

        /// <summary>
        /// These discovery list names match several EQobuzBrowseRoot members by name, such as
        /// newReleases and pressAwards.
        /// </summary>
        string DiscoverTab { get; }
        string NewReleases { get;  }
        string QobuzPlaylists { get; }
        string MostStreamed { get; }
        string BestSellers { get; }
        string QobuzPicks { get; }
        string PressAwards { get; }

        /// <summary>
        /// This tab's name matches the myQobuz browse root; Trending and TopAlbums follow it.
        /// </summary>
        string MyQobuzTab { get; }
        string Trending { get; }
        string TopAlbums { get; }
    }
}
