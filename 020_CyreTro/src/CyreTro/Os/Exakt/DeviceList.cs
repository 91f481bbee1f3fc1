/*
 * Holds the list of devices reported by an Exakt service. It builds that list either from an XML
 * document, through XmlSerialiser, or from a JSON array of device objects, which it wraps in a new
 * DeviceList.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace CyreTro.Os.Exakt
{
    [XmlType("DeviceList")]
    public class DeviceList
    {
        /// <summary>
        /// Each Device child element maps to one list entry, with no wrapping collection element
        /// around them.
        /// </summary>
        [XmlElement("Device")]
        public List<Device> Devices { get; set; }

        [XmlType("Device")]
        public class Device
        {
            public string Id { get; set; }
            public string Domain { get; set; }
            public string Type { get; set; }
            public string Model { get; set; }
            public string Serial { get; set; }
            public string Version { get; set; }
        }

        public static DeviceList FromXml(string xml)
        {
            return XmlSerialiser.Deserialise<DeviceList>(xml);
        }

        public static DeviceList FromJson(string json)
        {
            return new DeviceList { Devices = JsonConvert.DeserializeObject<List<Device>>(json) };
        }
    }
}
