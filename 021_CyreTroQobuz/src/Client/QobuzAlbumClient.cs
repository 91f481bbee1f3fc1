/*
 * Runs album catalogue requests through the QobuzClient base. Each method hands GetSnapshot a
 * factory that builds the request, a selector that takes the item list out of the response type,
 * and the caller's cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
    /// <summary>
    /// Album catalogue queries: an album's tracks, featured albums by slug, and album search.
    /// </summary>
    public class QobuzAlbumClient : QobuzClient
    {
        public QobuzAlbumClient(QobuzSession aQobuzSession) : base(aQobuzSession)
        {
        }

        public Task<ISnapshot<ITrack>> GetAlbumTracks(string albumId, CancellationToken cancellationToken)
        {
            // The request is passed as a factory, so it is built only when GetSnapshot calls it.
            return GetSnapshot<AlbumTracklistResponse, Track, ITrack>(
                () => requestFactory.GetAlbumTracks(albumId),
                response => response.Tracks,
                cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetFeaturedAlbums(string featuredSlug, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(
                () => requestFactory.GetFeaturedAlbums(featuredSlug),
                response => response.Albums,
                cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> SearchAlbums(string query, CancellationToken cancellationToken)
        {
            // Search builds its request here instead of through requestFactory: a GET on
            // catalog/search with the query and type=albums, and the albums list is taken from the
            // SearchResult.
            return GetSnapshot<SearchResult, Album, IAlbum>(
                () => RestRequest.Get()
                    .WithUrl("catalog/search")
                    .AddQueryString("query", query)
                    .AddQueryString("type", "albums"),
                aSearchResult => aSearchResult.Albums,
                cancellationToken);
        }
    }
}
