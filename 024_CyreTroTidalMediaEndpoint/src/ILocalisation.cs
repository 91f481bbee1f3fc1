/*
 * Declares the display strings that an implementation supplies for the Tidal endpoint's labels.
 * These cover favourite and user collections, tab captions, and new, recommended, local, top and
 * exclusive listings.
 */
namespace CyreTro.Tidal.MediaEndpoint
{
    public interface ILocalisation
    {
        string FavouriteArtists { get; }
        string FavouriteAlbums { get; }
        string FavouritePlaylists { get; }
        string FavouriteTracks { get; }
        string UserPlaylists { get; }

        /// <summary>
        /// Captions for the artist, album, playlist and track tabs.
        /// </summary>
        string ArtistTab { get; }
        string AlbumTab { get; }
        string PlaylistTab { get; }
        string TrackTab { get; }

        string NewAlbums { get; }
        string NewPlaylists { get; }
        string NewTracks { get; }

        string RecommendedAlbums { get; }
        string RecommendedPlaylists { get; }
        string RecommendedTracks { get; }

        string LocalAlbums { get; }
        string LocalPlaylists { get; }
        string LocalTracks { get; }

        string TopAlbums { get; }
        string TopTracks { get; }

        string ExclusivePlaylists { get; }

        /// <summary>
        /// Captions for the top-level browse tabs.
        /// </summary>
        string WhatsNewTab { get; }
        string TidalRisingTab { get; }
        string GenreTab { get; }
        string MyTidalTab { get; }
    }
}
