using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Replay gain values of a track as deserialized from JSON.
    /// </summary>
    public class AudioInfo : IAudioInfo
    {
        [JsonProperty("replaygain_track_peak")]
        public long ReplaygainTrackPeak { get; set; }

        [JsonProperty("replaygain_track_gain")]
        public double ReplaygainTrackGain { get; set; }
    }
}
