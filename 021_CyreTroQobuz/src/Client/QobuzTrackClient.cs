/*
 * Searches the catalogue for tracks and returns the matches as a snapshot through the inherited
 * GetSnapshot helper.
 */
using CyreTro.MediaEndpoint.Support;
using System.Threading;
using System.Threading.Tasks;
namespace CyreTro.Qobuz.Client
{
    public class QobuzTrackClient : QobuzClient
    {
        public QobuzTrackClient(QobuzSession aQobuzSession) : base(aQobuzSession) { }
        /// <summary>
        /// Builds a GET request to catalog/search with the query and type=tracks inline, passed as
        /// a factory so GetSnapshot creates it. No authentication check runs first here.
        /// </summary>
        public Task<ISnapshot<ITrack>> SearchTracks(string query, CancellationToken cancellationToken)
        {
            return GetSnapshot<SearchResult, Track, ITrack>(
                () => RestRequest.Get().WithUrl("catalog/search").AddQueryString("query", query).AddQueryString("type", "tracks"),
                aSearchResult => aSearchResult.Tracks,
                cancellationToken
                );
        }
    }
}
