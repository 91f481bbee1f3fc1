/*
 * Fetches the signed-in user's purchased albums and purchased tracks as snapshots. Each method
 * passes three things to the inherited GetSnapshot helper: a request builder from the inherited
 * request factory, a selector for the list inside the response, and the cancellation token.
 */
using CyreTro.MediaEndpoint.Support;
using System.Threading;
using System.Threading.Tasks;
namespace CyreTro.Qobuz.Client
{
    public class QobuzPurchaseClient : QobuzClient
    {
        public QobuzPurchaseClient(QobuzSession aQobuzSession) : base (aQobuzSession) { }
        /// <summary>
        /// CheckAuthentication runs before GetSnapshot is reached, when the method is called rather
        /// than when the returned task is awaited. The generic arguments give the response type,
        /// the concrete item type and the interface the snapshot exposes.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetPurchasedAlbums(CancellationToken cancellationToken)
        {
            CheckAuthentication();
            return GetSnapshot<PurchasedAlbumsResponse, Album, IAlbum>(
                requestFactory.GetUserPurchasedAlbums,
                response => response.Albums,
                cancellationToken
                );
        }

        /// <summary>
        /// Same sequence as GetPurchasedAlbums, using PurchasedTracksResponse and its Tracks list.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetPurchasedTracks(CancellationToken cancellationToken)
        {
            CheckAuthentication();
            return GetSnapshot<PurchasedTracksResponse, Track, ITrack>(
                requestFactory.GetUserPurchasedTracks,
                response => response.Tracks,
                cancellationToken
                );
        }

    }
}
