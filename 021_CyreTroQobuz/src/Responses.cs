/*
 * Declares the shapes that Newtonsoft.Json fills from the API's JSON replies, one class per kind
 * of reply. Most replies wrap their items in a DeserializableFragment of the item type, and the
 * favourites, purchases and user playlist replies also carry a User with an id and a login.
 * JsonProperty names bind each property to the API's snake_case field, and any field missing from
 * the JSON keeps its default value. Only RecordLabel is public, exposed through IRecordLabel; the
 * reply wrappers stay internal to the library.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class RecordLabel : IRecordLabel
    {
        [JsonProperty("id")]
        public uint Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        /// <summary>
        /// supplier_id and albums_count are read as 64-bit numbers, while the label id is a uint.
        /// </summary>
        [JsonProperty("supplier_id")]
        public long SupplierId { get; set; }

        [JsonProperty("albums_count")]
        public long AlbumsCount { get; set; }
    }

    class AlbumTracklistResponse
    {
        /// <summary>
        /// The album reply's id is read from qobuz_id, not from id.
        /// </summary>
        [JsonProperty(PropertyName = "qobuz_id")]
        public ulong Id { get; set; }

        [JsonProperty(PropertyName="tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    class ArtistAlbumsResponse
    {
        [JsonProperty(PropertyName = "id")]
        public ulong Id { get; set; }

        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    class FavouriteAlbumsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    class FavouriteArtistsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "artists")]
        public DeserializableFragment<Artist> Artists { get; set; }
    }

    class FavouritePlaylistsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "playlists")]
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    class FavouriteTracksResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    class FeaturedAlbumsResponse
    {
        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    class FeaturedPlaylistsResponse
    {
        [JsonProperty(PropertyName = "playlists")]
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    class FeaturedArtistsResponse
    {
        [JsonProperty(PropertyName = "artists")]
        public DeserializableFragment<Artist> Artists { get; set; }
    }

    class GenreResponse
    {
        [JsonProperty(PropertyName = "genres")]
        public DeserializableFragment<Genre> Genres { get; set; }
    }

    class PlaylistTracklistResponse
    {
        [JsonProperty(PropertyName = "id")]
        public ulong Id { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    class PurchasedAlbumsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    class PurchasedTracksResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    class RecordLabelResponse
    {
        [JsonProperty(PropertyName = "labels")]
        public DeserializableFragment<RecordLabel> RecordLabels { get; set; }
    }

    /// <summary>
    /// Uses the same artists fragment shape as the featured artists reply.
    /// </summary>
    class SimilarArtistsResponse
    {
        [JsonProperty(PropertyName = "artists")]
        public DeserializableFragment<Artist> Artists { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so Newtonsoft matches JSON names to property names ignoring
    /// case; for example, albums fills Albums.
    /// </summary>
    class SearchResult
    {
        public DeserializableFragment<Album> Albums { get; set; }
        public DeserializableFragment<Artist> Artists { get; set; }
        public DeserializableFragment<Track> Tracks { get; set; }
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    class UserPlaylistsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "playlists")]
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    class User
    {
        [JsonProperty(PropertyName = "id")]
        public ulong Id { get; set; }

        /// <summary>
        /// The API's login field is exposed as Username.
        /// </summary>
        [JsonProperty(PropertyName = "login")]
        public string Username { get; set; }
    }
}
