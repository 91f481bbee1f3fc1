/*
 * Turns each catalogue query into a new GET request whose path is a service name and a method name
 * joined by a slash. Query parameters are taken from the fixed name tables below. The
 * genre-filtered variants build no path of their own: each calls its unfiltered method and adds
 * one more parameter to the request that comes back, so changing a base method also changes its
 * variants. The factory holds no instance fields, so its calls never affect one another.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.Support.Extensions;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Builds unsent GET requests for the catalogue API. URLs are relative to the base address of
    /// the IRestApi they are sent through; app id and user token are added later by QobuzSession.
    /// </summary>
    public class QobuzRequestFactory
    {
        /// <summary>
        /// These form the first path segment and name the service that handles the call.
        /// </summary>
        const string kArtistService = "artist";
        const string kAlbumService = "album";
        const string kPlaylistService = "playlist";
        const string kFavouriteService = "favorite";
        const string kCatalogService = "catalog";
        const string kGenreService = "genre";
        const string kPurchaseService = "purchase";
        const string kLabelService = "label";

        /// <summary>
        /// These form the second path segment and name the method within the service;
        /// AppendToBaseUrl joins the two, so album and getFeatured give album/getFeatured.
        /// </summary>
        const string kGet = "get";
        const string kList = "list";
        const string kGetFeatured = "getFeatured";
        const string kGetUserFavourites = "getUserFavorites";
        const string kGetUserPlaylists = "getUserPlaylists";
        const string kGetUserPurchases = "getUserPurchases";

        /// <summary>
        /// These are query parameter names as the API expects them; genre_id and genre_ids are
        /// distinct names, and each method below picks one of them.
        /// </summary>
        const string kType = "type";
        const string kFilter = "filter";
        const string kArtistId = "artist_id";
        const string kAlbumId = "album_id";
        const string kPlaylistId = "playlist_id";
        const string kExtra = "extra";
        const string kGenreId = "genre_id";
        const string kGenreIds = "genre_ids";

        /// <summary>
        /// These are values sent in the type, extra and filter parameters, and the same value can
        /// mean different things per endpoint: tracks is a favourites type but a playlist extra.
        /// </summary>
        const string kArtists = "artists";
        const string kAlbums = "albums";
        const string kTracks = "tracks";
        const string kNewReleases = "new-releases";
        const string kMostStreamed = "most-streamed";
        const string kEditorPicks = "editor-picks";
        const string kRecentReleases = "recent-releases";
        const string kPressAwards = "press-awards";
        /// <summary>
        /// owner and subscriber are the filter values for getUserPlaylists, selecting the user's
        /// own playlists or the subscribed ones.
        /// </summary>
        const string kOwner = "owner";
        const string kSubscriber = "subscriber";

        /// <summary>
        /// Sends album/get with album_id set to the given id.
        /// </summary>
        public IRestRequest GetAlbumTracks(string albumId)
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kAlbumService, kGet))
                .AddQueryString(kAlbumId, albumId);
        }

        /// <summary>
        /// featuredSlug is passed unchanged as the type value, so the caller chooses the list, for
        /// example new-releases.
        /// </summary>
        public IRestRequest GetFeaturedAlbums(string featuredSlug)
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured))
                .AddQueryString(kType, featuredSlug);
        }

        public IRestRequest GetFeaturedPlaylists(string featuredSlug)
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kPlaylistService, kGetFeatured))
                .AddQueryString(kType, featuredSlug);
        }

        /// <summary>
        /// With no slug, the type defaults to editor-picks.
        /// </summary>
        public IRestRequest GetFeaturedPlaylists()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kPlaylistService, kGetFeatured))
                .AddQueryString(kType, kEditorPicks);
        }

        /// <summary>
        /// Adds genre_ids to the slugged request, so ("editor-picks", "64") yields
        /// type=editor-picks and genre_ids=64.
        /// </summary>
        public IRestRequest GetFeaturedPlaylistsByGenre(string featuredSlug, string genreId)
        {
            return GetFeaturedPlaylists(featuredSlug).AddQueryString(kGenreIds, genreId);
        }

        /// <summary>
        /// Several ids travel in one genre_ids value, formatted by ToCommaSeparatedValues.
        /// </summary>
        public IRestRequest GetFeaturedPlaylistsByGenres(string featuredSlug, string[] genreIds)
        {
            return GetFeaturedPlaylists(featuredSlug).AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetFeaturedPlaylistsByGenre(string genreId)
        {
            return GetFeaturedPlaylists().AddQueryString(kGenreIds, genreId);
        }

        public IRestRequest GetFeaturedPlaylistsByGenres(string[] genreIds)
        {
            return GetFeaturedPlaylists().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        /// <summary>
        /// extra=tracks asks for the playlist's tracks along with the playlist itself.
        /// </summary>
        public IRestRequest GetPlaylistTracks(string playlistId)
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kPlaylistService, kGet))
                .AddQueryString(kPlaylistId, playlistId)
                .AddQueryString(kExtra, kTracks);
        }

        public IRestRequest GetFavouriteAlbums()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kFavouriteService, kGetUserFavourites))
                .AddQueryString(kType, kAlbums);
        }

        /// <summary>
        /// Favourite playlists come from playlist/getUserPlaylists with filter=subscriber, not from
        /// the favorite service used for albums, tracks and artists.
        /// </summary>
        public IRestRequest GetFavouritePlaylists()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kPlaylistService, kGetUserPlaylists))
                .AddQueryString(kFilter, kSubscriber);

        }

        public IRestRequest GetFavouriteTracks()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kFavouriteService, kGetUserFavourites))
                .AddQueryString(kType, kTracks);
        }

        public IRestRequest GetFavouriteArtists()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kFavouriteService, kGetUserFavourites))
                .AddQueryString(kType, kArtists);
        }

        /// <summary>
        /// Carries no parameters beyond those the session adds when it sends the request.
        /// </summary>
        public IRestRequest GetGenres()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kGenreService, kList));
        }

        /// <summary>
        /// Featured artists go through the catalog service rather than the artist service, with
        /// type=artists.
        /// </summary>
        public IRestRequest GetFeaturedArtists()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kCatalogService, kGetFeatured))
                .AddQueryString(kType, kArtists);
        }

        public IRestRequest GetFeaturedArtistsByGenre(string genreId)
        {
            return GetFeaturedArtists().AddQueryString(kGenreIds, genreId);
        }

        public IRestRequest GetFeaturedArtistsByGenres(string[] genreIds)
        {
            return GetFeaturedArtists().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        /// <summary>
        /// artistId is numeric here, unlike the string ids taken by the other methods; extra=albums
        /// asks for the artist's albums.
        /// </summary>
        public IRestRequest GetArtistAlbums(uint artistId)
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kArtistService, kGet))
                .AddQueryString(kArtistId, artistId)
                .AddQueryString(kExtra, kAlbums);
        }

        public IRestRequest GetRecordLabels()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kLabelService, kList));
        }

        /// <summary>
        /// New releases, top albums, trending and press awards all use album/getFeatured and differ
        /// only in their type value.
        /// </summary>
        public IRestRequest GetNewReleases()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured))
                .AddQueryString(kType, kNewReleases);
        }

        /// <summary>
        /// The single-genre filter sends genre_id, while the multi-genre overload below sends
        /// genre_ids.
        /// </summary>
        public IRestRequest GetNewReleasesByGenre(string genreId)
        {
            return GetNewReleases().AddQueryString(kGenreId, genreId);
        }

        public IRestRequest GetNewReleasesByGenres(string[] genreIds)
        {
            return GetNewReleases().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetTopAlbums()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured))
                .AddQueryString(kType, kMostStreamed);
        }

        public IRestRequest GetTopAlbumsByGenre(string genreId)
        {
            return GetTopAlbums().AddQueryString(kGenreId, genreId);
        }

        public IRestRequest GetTopAlbumsByGenres(string[] genreIds)
        {
            return GetTopAlbums().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        /// <summary>
        /// Trending maps to the recent-releases type.
        /// </summary>
        public IRestRequest GetTrending()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured))
                .AddQueryString(kType, kRecentReleases);
        }

        public IRestRequest GetTrendingByGenre(string genreId)
        {
            return GetTrending().AddQueryString(kGenreId, genreId);
        }

        public IRestRequest GetTrendingByGenres(string[] genreIds)
        {
            return GetTrending().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetPressAwards()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured))
                .AddQueryString(kType, kPressAwards);
        }

        /// <summary>
        /// Unlike the other single-genre album filters, this one sends genre_ids.
        /// </summary>
        public IRestRequest GetPressAwardsByGenre(string genreId)
        {
            return GetPressAwards().AddQueryString(kGenreIds, genreId);
        }

        public IRestRequest GetPressAwardsByGenres(string[] genreIds)
        {
            return GetPressAwards().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetUserPlaylists()
        {
            return RestRequest.Get()
                .WithUrl(AppendToBaseUrl(kPlaylistService, kGetUserPlaylists))
                .AddQueryString(kFilter, kOwner);
        }

        /// <summary>
        /// Builds purchase/getUserPurchases by direct concatenation, the same path form
        /// AppendToBaseUrl gives; the two purchase methods below start from this request.
        /// </summary>
        public IRestRequest GetUserPurchases()
        {
            return RestRequest.Get()
                .WithUrl(kPurchaseService + "/" + kGetUserPurchases);
        }

        /// <summary>
        /// Adds type=albums to narrow the purchases to albums.
        /// </summary>
        public IRestRequest GetUserPurchasedAlbums()
        {
            return GetUserPurchases().AddQueryString(kType, kAlbums);
        }

        public IRestRequest GetUserPurchasedTracks()
        {
            return GetUserPurchases().AddQueryString(kType, kTracks);
        }

        /// <summary>
        /// Joins service and method with a slash, relative to the base address.
        /// </summary>
        string AppendToBaseUrl(string service, string method)
        {
            // No leading slash is added, so ("genre", "list") gives genre/list.
            return service + "/" + method;
        }
    }
}
