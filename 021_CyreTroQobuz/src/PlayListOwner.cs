/*
 * Maps a playlist owner's JSON id and name for Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class PlaylistOwner : IPlaylistOwner
    {
        [JsonProperty("id")]
        public uint Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
