using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralvivel.Objects;

namespace Ralvivel
{
    /// <summary>
    /// .NET abstraction of the Ralvivel API protocol. 
    /// </summary>
    public interface IRalvivelClient : IDisposable
    {
        /// <summary>
        /// Device identifier that is provided during IRalvivelClient initialization and is used to identify service requests
        /// </summary>
        string DeviceId { get; }
        /// <summary>
        /// Service identifier that is provided by the callbacks path on service creation 
        /// </summary>
        string ServiceId { get; }
        /// <summary>
        /// Base URL of the service endpoint, that is obtained by querying /v1/resources REST API endpoint
        /// </summary>
        string ServiceEndpoint { get; }
        /// <summary>
        /// Stream of usernames. Current username can be NULL if no login details were entered yet or are invalid currently.
        /// </summary>
        IObservable<string> CurrentUsername { get; }
        /// <summary>
        /// Current state of the service. Changes according to login state. Returns Refreshing and RefreshFailed states only
        /// when Login or Logout functions are executed.
        /// </summary>
        IObservable<ERalvivelServiceState> State { get; }
        
        /// <summary>
        /// This API returns the root items of the service object tree.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IReadOnlyList<IRalvivelObject>> GetRootBrowseTree(CancellationToken cancellationToken);
        
        /// <summary>
        /// This API returns the RalvivelObject that is located on the given URL address.
        /// </summary>
        /// <param name="itemUrl"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> GetObject(string itemUrl, CancellationToken cancellationToken);

        /// <summary>
        /// This API returns the RalvivelObject that is located on the given URL address.
        /// </summary>
        /// <param name="containerUrl"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> GetContainerContents(string containerUrl, CancellationToken cancellationToken);
        
        /// <summary>
        /// The SearchAlbums API can be used to search in the content catalog and return all items that
        /// match the search query.
        /// The API will only return the albums within the result and will ignore all the other items.
        /// If there is no search result, an empty collection object will be returned.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> SearchAlbums(string query, CancellationToken cancellationToken);

        /// <summary>
        /// The SearchArtists API can be used to search in the content catalog and return all items that
        /// match the search query.
        /// The API will only return the artists within the result and will ignore all the other items.
        /// If there is no search result, an empty collection object will be returned.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> SearchArtists(string query, CancellationToken cancellationToken);

        /// <summary>
        /// The SearchPlaylist API can be used to search in the content catalog and return all items that
        /// match the search query.
        /// The API will only return the playlists within the result and will ignore all the other items.
        /// If there is no search result, an empty collection object will be returned.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> SearchPlaylists(string query, CancellationToken cancellationToken);

        /// <summary>
        /// The SearchTracks API can be used to search in the content catalog and return all items that
        /// match the search query.
        /// The API will only return the tracks within the result and will ignore all the other items.
        /// If there is no search result, an empty collection object will be returned.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> SearchTracks(string query, CancellationToken cancellationToken);

        /// <summary>
        /// The SearchRadio API can be used to search in the content catalog and return all items that
        /// match the search query.
        /// The API will only return Network objects within the result and will ignore all the other items.
        /// If there is no search result, an empty collection object will be returned.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> SearchRadio(string query, CancellationToken cancellationToken);

        /// <summary>
        /// The MakeFavouriteRequest API can be used to call favourite service contents from legacy service backend
        /// </summary>
        /// <param name="favouriteUrl"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> MakeFavouriteRequest(string favouriteUrl, CancellationToken cancellationToken);
        
        /// <summary>
        /// The MakePlaylistRequest API can be used to call playlist service contents from legacy service backend
        /// </summary>
        /// <param name="playlistUrl"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRalvivelObject> MakePlaylistRequest(string playlistUrl, CancellationToken cancellationToken);
        
        /// <summary>
        /// This API can be used to perform login to some service backend using username/password.
        /// The signature of the login endpoint function is obtained by calling GetObject of Form after calling
        /// GetObject(/v1/login) to obtain a login endpoint path.
        /// After calling Login, the service can return ERalvivelObjectType.Form with username/password field so the user can
        /// resolve the login issue or the client may start to work as usual, consuming Message objects. 
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        Task<bool> Login(string username, string password);

        /// <summary>
        /// Logout the service from the service endpoint
        /// </summary>
        /// <returns></returns>
        Task Logout();
    }
}
