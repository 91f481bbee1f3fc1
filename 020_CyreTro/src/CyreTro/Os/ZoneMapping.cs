using CyreTro.Os.App;
using Newtonsoft.Json;

namespace CyreTro.Os
{
    /// <summary>
    /// One route of a zone master, as the Zones service reports it in JSON.
    /// </summary>
    public class ZoneMapping : IZoneMapping
    {
        [JsonProperty("input")]
        public string InputUdn { get; set; }

        [JsonProperty("output")]
        public string OutputUdn { get; set; }
    }
}
