using Newtonsoft.Json;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// What the cloud knows a device can do.
    /// </summary>
    public class DeviceCapabilities
    {
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }
}
