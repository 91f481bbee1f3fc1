/*
 * Data classes for music-service JSON responses, filled by Newtonsoft.Json, whose JsonProperty
 * attributes map JSON names onto differently named properties. Album, Artist, BrowseRoot and
 * Playlist each turn an EArtworkResolution into a pixel width and height. They pass that size and
 * their stored artwork id to TidalClient.GetArtworkUri. Contributor, ContributorEntry, RecordLabel
 * and PlaylistCreator keep a TidalClient reference, which is set only when their Deserialize
 * method is called. DeserializableFragment<T>, Favourite<T> and FavouritesSummary wrap lists,
 * timestamps and id sets around the item types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Album record exposed through IAlbum and IStreamable. Artist, label and duration come from
    /// nested or raw JSON fields and are exposed through safer read-only wrappers.
    /// </summary>
    class Album : IAlbum, IStreamable
    {

        public uint Id { get; set; }

        public string Title { get; set; }

        public uint NumberOfTracks { get; set; }

        public uint NumberOfVolumes { get; set; }

        public DateTime? ReleaseDate { get; set; }

        public string Copyright { get; set; }
        public string Type { get; set; }

        public string Url { get; set; }

        public string ReleaseYear { get; set; }

        public string AlbumCover { get; set; }

        public uint PartialNumberOfTracks { get; set; }

        public string Genre { get; set; }

        /// <summary>
        /// Clamps the raw JSON duration so a negative value cannot wrap around when cast to uint.
        /// For example, -5 gives 0 and 245 gives 245.
        /// </summary>
        public uint Duration { get => (uint)(DurationInternal > 0 ? DurationInternal : 0 ); }

        /// <summary>
        /// A missing "artist" object gives an empty name here and an ArtistId of 0, rather than a
        /// null dereference.
        /// </summary>
        public string ArtistName { get => ArtistInternal?.Name ?? string.Empty; }
        public uint ArtistId { get => ArtistInternal?.Id ?? 0; }

        [JsonProperty(PropertyName = "artist")]
        public Artist ArtistInternal { get; set; }

        /// <summary>
        /// Exposes the JSON-bound concrete RecordLabel through the IRecordLabel interface.
        /// </summary>
        public IRecordLabel RecordLabel { get => RecordLabelInternal; }
        [JsonProperty(PropertyName = "recordLabel")]
        public RecordLabel RecordLabelInternal { get; set; }

        [JsonProperty(PropertyName = "duration")]
        public int DurationInternal { get; set; }


        public DateTime? FavouritedAt { get; set; }


        public string SalesStartDate { get; set; }


        public bool SalesReady { get; set; }


        public bool AlbumOnly { get; set; }


        public bool TrackOnly { get; set; }


        public string PriceCode { get; set; }

        public string Cover { get; set; }
        /// <summary>
        /// Filled from the JSON "cover" field; both ArtworkUri overloads build their address from
        /// this id.
        /// </summary>
        [JsonProperty(PropertyName = "cover")]
        public string ArtworkId { get; set; }


        /// <summary>
        /// Album covers are square: Low is 320x320, Medium 640x640 and High 1280x1280. If control
        /// passes the default branch, width and height stay 0 and are passed on as 0.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            uint lcWidth = 0;
            uint lcHeight = 0;
            switch (aResolution)
            {
                case EArtworkResolution.Low:
                    lcWidth = lcHeight = 320;
                    break;
                case EArtworkResolution.Medium:
                    lcWidth = lcHeight = 640;
                    break;
                case EArtworkResolution.High:
                    lcWidth = lcHeight = 1280;
                    break;
                default:
                    Do.Assert(false);
                    break;
            }

            return ArtworkUri(lcWidth,lcHeight);
        }

        public string ArtworkUri(uint aWidth,uint aHeight) => TidalClient.GetArtworkUri(ArtworkId,aWidth,aHeight);

        public bool StreamReady { get; set; }
        public string StreamStartDate { get; set; }
        public bool AllowStreaming { get; set; }
        public bool PremiumStreamingOnly { get; set; }

        public override string ToString()
        {
            return string.Format("Album ({0})", Title);
        }
    }

    /// <summary>
    /// Artist record; its main picture comes from the JSON "picture" field and any extra images
    /// come from "images".
    /// </summary>
    class Artist : IArtist
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public DateTime? FavouritedAt { get; set; }

        public string Url { get; set; }
        [JsonProperty(PropertyName = "picture")]
        public string ArtworkId { get; set; }
        /// <summary>
        /// Low and Medium are square (160 and 480), but High asks for a 1080x720 landscape image.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            uint lcWidth = 0;
            uint lcHeight = 0;
            switch (aResolution)
            {
                case EArtworkResolution.Low:
                    lcWidth = lcHeight = 160;
                    break;
                case EArtworkResolution.Medium:
                    lcWidth = lcHeight = 480;
                    break;
                case EArtworkResolution.High:
                    lcWidth = 1080;
                    lcHeight = 720;
                    break;
                default:
                    Do.Assert(false);
                    break;
            }

            return ArtworkUri(lcWidth, lcHeight);
        }

        public string ArtworkUri(uint aWidth, uint aHeight) => TidalClient.GetArtworkUri(ArtworkId, aWidth, aHeight);

        /// <summary>
        /// Yields null, not an empty sequence, when the JSON had no "images" array.
        /// </summary>
        public IEnumerable<IArtwork> AdditionalArtwork => ArtworkInternal?.AsEnumerable<IArtwork>();
        /// <summary>
        /// Asks for Low, then Medium, then High, and stops at the first size whose URI is
        /// non-empty. Each check is a separate GetArtworkUri call.
        /// </summary>
        public bool HasArtwork => !string.IsNullOrEmpty(ArtworkUri(EArtworkResolution.Low)) || !string.IsNullOrEmpty(ArtworkUri(EArtworkResolution.Medium)) || !string.IsNullOrEmpty(ArtworkUri(EArtworkResolution.High));
        [JsonProperty(PropertyName = "images")]
        public List<Artwork> ArtworkInternal { get; set; }

        public override string ToString()
        {
            return string.Format("Artist ({0})", Name);
        }
    }

    /// <summary>
    /// Biography text with its source, summary and last update time; it has no client reference or
    /// artwork.
    /// </summary>
    class ArtistBiography : IArtistBiography
    {

        public string Text { get; set; }

        public string Source { get; set; }

        public string Summary { get; set; }

        public DateTime LastUpdated { get; set; }

    }

    /// <summary>
    /// One entry of an artist's "images" list. Main is the artwork id used to build a URI at a size
    /// the caller picks.
    /// </summary>
    class Artwork : IArtwork
    {

        public string GetUri(uint aWidth, uint aHeight)
        {
            // Without a Main id, an empty string is returned and TidalClient is not called.
            if (!string.IsNullOrEmpty(Main))
            {
                return TidalClient.GetArtworkUri(Main, aWidth, aHeight);
            }

            return string.Empty;
        }

        public string Main { get; set; }
    }

    /// <summary>
    /// Browse entry point whose flags say which kinds of content can be found under Path. RootType
    /// changes its artwork shape.
    /// </summary>
    class BrowseRoot : IBrowseRoot
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool HasPlaylists { get; set; }
        public bool HasArtists { get; set; }
        public bool HasAlbums { get; set; }
        public bool HasTracks { get; set; }
        public string RootType { get; set; }
        [JsonProperty(PropertyName = "image")]
        public string ArtworkId { get; set; }


        /// <summary>
        /// Sizes are worked out as int and cast to uint at the end.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            int lcWidth = 0;
            int lcHeight = 0;

            // Only the exact, case-sensitive RootType "genre" counts as a genre.
            bool isGenre = RootType == "genre";

            switch (aResolution)
            {
                case EArtworkResolution.Low:
                    lcWidth = lcHeight = 320;
                    break;
                case EArtworkResolution.Medium:
                    // Medium artwork for a genre root is a 640x426 landscape image, while any
                    // other root gets a 684x684 square.
                    lcWidth = isGenre ? 640 : 684;
                    lcHeight = isGenre ? 426 : 684;
                    break;
                case EArtworkResolution.High:
                    // High resolution is a 2560x500 banner, the same for every root type.
                    lcWidth = 2560;
                    lcHeight = 500;
                    break;
                default:
                    Do.Assert(false);
                    break;
            }


            return ArtworkUri((uint)lcWidth, (uint)lcHeight);
        }

        public string ArtworkUri(uint aWidth, uint aHeight) => TidalClient.GetArtworkUri(ArtworkId, aWidth, aHeight);

        public override string ToString()
        {
            return string.Format("BrowseRoot ({0})", Name);
        }
    }

    /// <summary>
    /// Named contributor with an id. The Deserialize hook from IDeserializable&lt;TidalClient&gt;
    /// stores the client that produced it.
    /// </summary>
    public class Contributor : IContributor, IDeserializable<TidalClient>
    {
        public string Name { get; set; }
        public uint Id { get; set; }

        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient client)
        {
            Client = client;
        }
    }

    /// <summary>
    /// Groups contributors under one Type string. Only this entry gets the client from its own
    /// Deserialize call; the Contributor items keep their own reference.
    /// </summary>
    class ContributorEntry : IContributorEntry, IDeserializable<TidalClient>
    {
        public string Type { get; set; }
        public List<Contributor> Contributors { get; set; }

        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient client)
        {
            Client = client;
        }
    }

    /// <summary>
    /// Paged list envelope. Total comes from JSON "totalNumberOfItems", and Limit and Offset
    /// describe the slice held in Items.
    /// </summary>
    class DeserializableFragment<T>
    {
        [JsonProperty(PropertyName = "totalNumberOfItems")]
        public uint Total { get; set; }

        public uint Limit { get; set; }

        public uint Offset { get; set; }

        public List<T> Items { get; set; }
    }

    /// <summary>
    /// Pairs an item of any type with the time it was marked as a favourite; Created stays null
    /// when the JSON omits it.
    /// </summary>
    class Favourite<T>
    {
        public DateTime? Created { get; set; }
        public T Item { get; set; }
    }

    /// <summary>
    /// Favourite ids grouped by upper-case JSON keys. Albums, artists and tracks are numeric ids,
    /// while playlist ids are strings.
    /// </summary>
    public class FavouritesSummary
    {
        [JsonProperty(PropertyName = "ALBUM")]
        public int[] Albums;
        [JsonProperty(PropertyName = "ARTIST")]
        public int[] Artists;
        [JsonProperty(PropertyName = "TRACK")]
        public int[] Tracks;
        [JsonProperty(PropertyName = "PLAYLIST")]
        public string[] Playlists;
    }

    /// <summary>
    /// Playlist creator holding only an id. Deserialize stores the client passed in, though this
    /// class does not declare IDeserializable.
    /// </summary>
    class PlaylistCreator
    {
        public uint Id { get; set; }

        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient aClient)
        {
            Client = aClient;
        }
    }

    /// <summary>
    /// Playlist record with two artwork ids, a wide "image" and a "squareImage". The resolution
    /// overload uses the square one.
    /// </summary>
    class Playlist : IPlaylist
    {
        public uint Id { get; set; }
        public string Uuid { get; set; }
        public string Title { get; set; }

        public uint NumberOfTracks { get; set; }
        [JsonProperty(PropertyName = "creator")]
        public PlaylistCreator CreatorInternal { get; set; }

        /// <summary>
        /// Reads the id from the nested "creator" JSON object.
        /// </summary>
        public uint CreatorId { get { return CreatorInternal.Id; } }
        public string Description { get; set; }
        [JsonProperty(PropertyName = "duration")]
        public int DurationInternal { get; set; }
        /// <summary>
        /// Same clamping as Album.Duration: negative raw values become 0.
        /// </summary>
        public uint Duration { get => (uint)(DurationInternal > 0 ? DurationInternal : 0 ); }
        public DateTime? LastUpdated { get; set; }
        public DateTime? Created { get; set; }
        public string Type { get; set; }
        public bool IsPublicPlaylist { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Checks Low, Medium and High in that order and stops at the first non-empty URI. Each
        /// check builds a square-image URI.
        /// </summary>
        public bool HasArtwork { get => !string.IsNullOrEmpty(ArtworkUri(EArtworkResolution.Low)) || !string.IsNullOrEmpty(ArtworkUri(EArtworkResolution.Medium)) || !string.IsNullOrEmpty(ArtworkUri(EArtworkResolution.High)); }
        public DateTime? FavouritedAt { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string ArtworkId { get; set; }
        [JsonProperty(PropertyName = "squareImage")]
        public string SquareArtworkId { get; set; }

        /// <summary>
        /// Every resolution is square (160, 480 or 1080 pixels) and is built from SquareArtworkId.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            uint lcWidth = 0;
            uint lcHeight = 0;
            switch (aResolution)
            {
                case EArtworkResolution.Low:
                    lcWidth = 160;
                    lcHeight = 160;
                    break;
                case EArtworkResolution.Medium:
                    lcWidth = 480;
                    lcHeight = 480;
                    break;
                case EArtworkResolution.High:
                    lcWidth = 1080;
                    lcHeight = 1080;
                    break;
                default:
                    Do.Assert(false);
                    break;
            }

            return ArtworkUri(lcWidth, lcHeight, true);
        }

        /// <summary>
        /// Setting isSquare to false switches to the non-square "image" id, keeping the size the
        /// caller passes in.
        /// </summary>
        public string ArtworkUri(uint aWidth, uint aHeight, bool isSquare = true) { return TidalClient.GetArtworkUri(isSquare ? SquareArtworkId : ArtworkId,aWidth,aHeight); }

        public override string ToString()
        {
            return string.Format("Playlist ({0})", Title);
        }
    }

    /// <summary>
    /// Record label with its sub-label and provider ids and names. Client is set through the
    /// IDeserializable hook.
    /// </summary>
    class RecordLabel : IRecordLabel, IDeserializable<TidalClient>
    {

        public uint Id { get; set; }

        public string Name { get; set; }

        public uint SubLabelId { get; set; }

        public string SubLabelName { get; set; }

        public uint ProviderId { get; set; }

        public string ProviderName { get; set; }

        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient aSession)
        {
            Client = aSession;
        }
    }

    /// <summary>
    /// Session values kept as strings: session id, user id and country code.
    /// </summary>
    public class Session
    {
        public string SessionId { get; set; }

        public string UserId { get; set; }

        public string CountryCode { get; set; }
    }

    /// <summary>
    /// HighestSoundQuality holds a quality name, and kLosslessQuality is the "LOSSLESS" value it
    /// can be compared with.
    /// </summary>
    public class Subscription
    {
        public const string kLosslessQuality = "LOSSLESS";
        public string HighestSoundQuality { get; set; }
    }
}
