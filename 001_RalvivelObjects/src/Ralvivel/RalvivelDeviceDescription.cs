using System.Collections.Generic;

namespace Ralvivel
{
    /// <summary>
    /// Describes the app install to the service: its id (the device id of every request), its
    /// name and version, and the languages it asks for.
    /// </summary>
    public class RalvivelDeviceDescription
    {
        public RalvivelDeviceDescription(string deviceId, string name, string version, IEnumerable<string> languages)
        {
            DeviceId = deviceId;
            Name = name;
            Version = version;
            Languages = languages;
        }

        public string DeviceId { get; }
        public string Name { get; }
        public string Version { get; }
        public IEnumerable<string> Languages { get; }
    }
}
