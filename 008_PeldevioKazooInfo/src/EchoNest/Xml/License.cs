/*
 * Maps a license block attached to a biography or image; every field, the version included, is
 * kept as raw text.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("license")]
    public class License
    {
        [XmlElement("type")]
        public string Type;
        [XmlElement("attribution")]
        public string Attribution;
        [XmlElement("attribution-url")]
        public string AttributionUrl;
        [XmlElement("url")]
        public string Url;
        [XmlElement("version")]
        public string Version;
    }
}
