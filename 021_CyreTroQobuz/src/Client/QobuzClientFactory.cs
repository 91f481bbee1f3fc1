/*
 * Gives one place to obtain seven client types bound to the same session. Each property getter
 * constructs a new client on every read, so two reads of ArtistClient return distinct instances
 * that share only iQobuzSession.
 */
namespace CyreTro.Qobuz.Client
{
    public class QobuzClientFactory
    {
        /// <summary>
        /// Set once by the constructor and passed unchanged to every client the properties create.
        /// </summary>
        protected readonly QobuzSession iQobuzSession;

        public QobuzArtistClient ArtistClient
        {
            get { return new QobuzArtistClient(iQobuzSession); }
        }

        public QobuzAlbumClient AlbumClient
        {
            get { return new QobuzAlbumClient(iQobuzSession); }
        }

        public QobuzFavouriteClient FavouriteClient
        {
            get { return new QobuzFavouriteClient(iQobuzSession); }
        }

        public QobuzGenreClient GenreClient
        {
            get { return new QobuzGenreClient(iQobuzSession); }
        }

        public QobuzPlaylistClient PlaylistClient
        {
            get { return new QobuzPlaylistClient(iQobuzSession); }
        }
        
        public QobuzPurchaseClient PurchaseClient
        {
            get { return new QobuzPurchaseClient(iQobuzSession); }
        }

        public QobuzTrackClient TrackClient
        {
            get { return new QobuzTrackClient(iQobuzSession); }
        }

        public QobuzClientFactory(QobuzSession aQobuzSession)
        {
            iQobuzSession = aQobuzSession;
        }
    }
}
