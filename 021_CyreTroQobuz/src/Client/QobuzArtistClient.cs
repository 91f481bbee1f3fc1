/*
 * Builds artist requests and hands each to the inherited GetSnapshot, together with a selector
 * that picks the result page out of the typed response. Search and similar-artist requests are
 * built inline with RestRequest, while album listing goes through requestFactory.
 */
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
    public class QobuzArtistClient : QobuzClient
    {
        public QobuzArtistClient(QobuzSession aQobuzSession) : base(aQobuzSession)
        {
        }

        /// <summary>
        /// Playlist search uses the same catalog/search endpoint; the type=artists parameter and
        /// the Artists selector are what make this an artist search.
        /// </summary>
        public Task<ISnapshot<IArtist>> SearchArtists(string query, CancellationToken cancellationToken)
        {
            return GetSnapshot<SearchResult, Artist, IArtist>(
                () => RestRequest.Get()
                        .WithUrl("catalog/search")
                        .AddQueryString("query", query)
                        .AddQueryString("type", "artists"),
                    (SearchResult aSearchResult) => aSearchResult.Artists, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, CancellationToken cancellationToken)
        {
            return GetSnapshot<ArtistAlbumsResponse, Album, IAlbum>(
                () => requestFactory.GetArtistAlbums(artistId),
                response => response.Albums,
                cancellationToken);
        }

        /// <summary>
        /// Takes the artist id as a string, unlike GetArtistAlbums, which takes a uint.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetSimiliarArtists(string artistId, CancellationToken cancellationToken)
        {
            return GetSnapshot<SimilarArtistsResponse, Artist, IArtist>(() =>
                RestRequest.Get()
                    .WithUrl("artist/getSimilarArtists")
                    .AddQueryString("artist_id", artistId), item => item.Artists, cancellationToken);
        }
    }
}
