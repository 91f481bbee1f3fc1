/*
 * Deserialisable track model: the JSON artist, album, record label and duration fields fill the
 * Internal properties. The ITrack getters derive artist name, album name, label and duration from
 * them. Artwork is delegated to the album when present, then to the artist, so a track has no
 * artwork of its own.
 */
using System;

using CyreTro.MediaEndpoint.Support;

using Newtonsoft.Json;

using Track = CyreTro.Tidal.Track;

namespace CyreTro.Tidal
{
    internal class Track : ITrack
    {
        public uint Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Clamps the raw JSON duration at zero: 240 stays 240, while -5 becomes 0 rather than
        /// wrapping to a huge unsigned value.
        /// </summary>
        public uint Duration { get => (uint)(DurationInternal > 0 ? DurationInternal : 0); }
        public uint TrackNumber { get; set; }
        public uint VolumeNumber { get; set; }
        public string Version { get; set; }
        public uint Popularity { get; set; }
        public string Copyright { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string SalesStartDate { get; set; }
        public bool SalesReady { get; set; }
        public bool AlbumOnly { get; set; }
        public string PriceCode { get; set; }
        /// <summary>
        /// Missing nested objects give an empty string rather than null.
        /// </summary>
        public string ArtistName { get => ArtistInternal?.Name ?? string.Empty; }
        public string AlbumName { get => AlbumInternal?.Title ?? string.Empty; }
        public IRecordLabel RecordLabel { get => RecordLabelInternal; }

        // Artwork
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            // The album's cover wins over the artist image; with neither, the empty string is
            // returned. This overload has no default, so a resolution must be passed when calling
            // on Track directly; via ITrack the High default applies.
            if (AlbumInternal != null)
                return AlbumInternal.ArtworkUri(aResolution);
            else if (ArtistInternal != null)
            {
                return ArtistInternal.ArtworkUri(aResolution);
            }
            else
            {
                return string.Empty;
            }
        }

        // Artwork
        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            if (AlbumInternal != null)
                return AlbumInternal.ArtworkUri(aWidth, aHeight);
            else if (ArtistInternal != null)
            {
                return ArtistInternal.ArtworkUri(aWidth, aHeight);
            }
            else
            {
                return string.Empty;
            }
        }

        // Is favourite
        public DateTime? FavouritedAt { get; set; }

        // IStreamable
        public bool StreamReady { get; set; }
        public string StreamStartDate { get; set; }
        public bool AllowStreaming { get; set; }
        public bool PremiumStreamingOnly { get; set; }

        // Internal
        [JsonProperty(PropertyName = "artist")]
        public Artist ArtistInternal { get; set; }
        [JsonProperty(PropertyName = "album")]
        public Album AlbumInternal { get; set; }
        [JsonProperty(PropertyName = "recordLabel")]
        public RecordLabel RecordLabelInternal { get; set; }

        /// <summary>
        /// Kept signed so a negative value can be deserialised; the public Duration clamps it.
        /// </summary>
        [JsonProperty(PropertyName = "duration")]
        public int DurationInternal { get; set; }

        public override string ToString()
        {
            return string.Format("Track ({0})", Title);
        }
    }
}
