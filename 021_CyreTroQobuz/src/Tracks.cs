/*
 * Holds one page of tracks: offset, limit and total come from the response, and each element of
 * items is deserialized as a Track through the per-item converter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz
{
    public class Tracks : ITracks
    {
        [JsonProperty("offset")]
        public long Offset { get; set; }
        [JsonProperty("limit")]
        public long Limit { get; set; }
        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("items", ItemConverterType = typeof(ConcreteTypeJsonConverter<Track>))]
        public List<ITrack> TrackList { get; set; }
    }
}
