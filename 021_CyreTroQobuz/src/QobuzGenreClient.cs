/*
 * Exposes genre browsing and per-genre album, artist and playlist listings as paged snapshots.
 * Each method passes GetSnapshot three things: a factory for the request, the response type to
 * deserialize, and an accessor that picks the paged list out of that response. The concrete item
 * type is exposed through its interface.
 */
using CyreTro.MediaEndpoint.Support;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Qobuz
{
    public class QobuzGenreClient : QobuzClient
    {
        public QobuzGenreClient(QobuzSession aQobuzSession) : base(aQobuzSession)
        { }

        public Task<ISnapshot<IGenre>> GetBrowseGenres(CancellationToken token)
        {
            // GetGenres is passed as a method group because it takes no arguments; the first page
            // and every later Read build a new request from it.
            return GetSnapshot<GenreResponse, Genre, IGenre>(requestFactory.GetGenres, response => response.Genres, token);
        }

        public Task<ISnapshot<IAlbum>> GetNewReleasesByGenre(string genreId, CancellationToken cancellationToken)
        {
            // The lambda captures genreId, so each page request rebuilt by Read targets the same
            // genre. The response's Albums fragment supplies the total and items.
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetNewReleasesByGenre(genreId), response => response.Albums, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetTopAlbumsByGenre(string genreId, CancellationToken cancellationToken)
        {
            // Uses the same response type and accessor as new releases; only the request factory
            // differs.
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetTopAlbumsByGenre(genreId), response => response.Albums, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetTrendingByGenre(string genreId, CancellationToken cancellationToken)
        {
            // Trending albums are read through the same FeaturedAlbumsResponse and Albums accessor
            // as the other album listings.
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetTrendingByGenre(genreId), response => response.Albums, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetPressAwardsByGenre(string genreId, CancellationToken cancellationToken)
        {
            // Press-award albums also come back as FeaturedAlbumsResponse, and their items are
            // exposed as IAlbum.
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetPressAwardsByGenre(genreId), response => response.Albums, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistsByGenre(string genreId, CancellationToken cancellationToken)
        {
            // Artists are deserialized as Artist from the response's Artists fragment and exposed
            // as IArtist.
            return GetSnapshot<FeaturedArtistsResponse, Artist, IArtist>(() => requestFactory.GetFeaturedArtistsByGenre(genreId), response => response.Artists, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetPlaylistsByGenre(string genreId, CancellationToken cancellationToken)
        {
            // Playlists are deserialized as the internal Playlist type, so its duration clamp and
            // description formatting apply to each item.
            return GetSnapshot<FeaturedPlaylistsResponse, Playlist, IPlaylist>(() => requestFactory.GetFeaturedPlaylistsByGenre(genreId), response => response.Playlists, cancellationToken);
        }
    }
}
