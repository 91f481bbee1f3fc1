/*
 * Builds unsent GET requests for Tidal catalogue and user-library endpoints. Each method pairs a
 * path template with its placeholder values through AddUrlSegment, and some also add query
 * parameters. The returned IRestRequest is not executed here.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    /// <summary>
    /// The class holds no state besides the base URI, so one instance can build any number of
    /// requests.
    /// </summary>
    public class TidalRequestFactory
    {
        /// <summary>
        /// Joined to paths with no separator, so it must end with '/'. A base of "api/v1/" plus
        /// "albums/{id}/tracks" gives "api/v1/albums/{id}/tracks", while "api/v1" would give
        /// "api/v1albums/{id}/tracks".
        /// </summary>
        private readonly string baseUri;
        
        public TidalRequestFactory(string baseUri)
        {
            this.baseUri = baseUri;
        }

        /// <summary>
        /// Both root and path are URL segments, so the caller sets the browse location. The sibling
        /// methods below append playlists, artists, albums or tracks to that same location.
        /// </summary>
        public IRestRequest GetBrowseRootContainer(string root, string path)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("{root}/{path}"))
                .AddUrlSegment("root", root)
                .AddUrlSegment("path", path);

            return request;
        }

        public IRestRequest GetBrowseRootPlaylists(string root, string path)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("{root}/{path}/playlists"))
                .AddUrlSegment("root", root)
                .AddUrlSegment("path", path);

            return request;
        }

        public IRestRequest GetBrowseRootArtists(string root, string path)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("{root}/{path}/artists"))
                .AddUrlSegment("root", root)
                .AddUrlSegment("path", path);

            return request;
        }

        public IRestRequest GetBrowseRootAlbums(string root, string path)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("{root}/{path}/albums"))
                .AddUrlSegment("root", root)
                .AddUrlSegment("path", path);

            return request;
        }

        public IRestRequest GetBrowseRootTracks(string root, string path)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("{root}/{path}/tracks"))
                .AddUrlSegment("root", root)
                .AddUrlSegment("path", path);

            return request;
        }

        /// <summary>
        /// The favourites and user-playlist requests differ only in the final path part after
        /// users/{id}.
        /// </summary>
        public IRestRequest GetFavouriteAlbums(string userId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("users/{id}/favorites/albums"))
                .AddUrlSegment("id", userId);

            return request;
        }

        public IRestRequest GetFavouritePlaylists(string userId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("users/{id}/favorites/playlists"))
                .AddUrlSegment("id", userId);

            return request;
        }

        public IRestRequest GetFavouriteTracks(string userId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("users/{id}/favorites/tracks"))
                .AddUrlSegment("id", userId);

            return request;
        }

        /// <summary>
        /// Unlike the other favourites requests, this one sorts artists by name in ascending order
        /// through the order and orderDirection query parameters.
        /// </summary>
        public IRestRequest GetFavouriteArtists(string userId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("users/{id}/favorites/artists"))
                .AddUrlSegment("id", userId)
                .AddQueryString("order", "NAME")
                .AddQueryString("orderDirection", "ASC");

            return request;
        }

        public IRestRequest GetUserPlaylists(string userId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("users/{id}/playlists"))
                .AddUrlSegment("id", userId);

            return request;
        }

        /// <summary>
        /// Album and artist ids are numeric, while playlist ids are strings.
        /// </summary>
        public IRestRequest GetAlbumTracks(uint albumId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("albums/{id}/tracks"))
                .AddUrlSegment("id", albumId);

            return request;
        }

        /// <summary>
        /// The enum member's name, as given by ToString(), becomes the filter value, so renaming a
        /// member changes the value sent.
        /// </summary>
        public IRestRequest GetArtistAlbums(uint artistId, EAlbumTypeFilter typeFilter)
        {
            IRestRequest request = RestRequest.Get()
                            .WithUrl(AppendToBaseUrl("artists/{id}/albums"))
                            .AddUrlSegment("id", artistId)
                            .AddQueryString("filter", typeFilter.ToString());

            return request;
        }

        public IRestRequest GetPlaylistTracks(string playlistId)
        {
            IRestRequest request = RestRequest.Get()
                .WithUrl(AppendToBaseUrl("playlists/{id}/tracks"))
                .AddUrlSegment("id", playlistId);

            return request;
        }

        /// <summary>
        /// Uses plain string concatenation, so no slash is added or removed, and placeholders stay
        /// as braces in the returned template.
        /// </summary>
        private string AppendToBaseUrl(string resource)
        {
            return $"{this.baseUri}{resource}";
        }
    }
}
