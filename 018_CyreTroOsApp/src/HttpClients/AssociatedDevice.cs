using Newtonsoft.Json;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// A device on the cloud account's list, as the devices endpoint returns it.
    /// </summary>
    public class AssociatedDevice
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("deviceCapabilities")]
        public DeviceCapabilities DeviceCapabilities { get; set; }
    }
}
