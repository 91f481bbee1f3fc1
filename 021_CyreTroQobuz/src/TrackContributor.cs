/*
 * Maps a contributor's name and numeric id from JSON for track performers and composers.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class TrackContributor : ITrackContributor
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }
    }
}
