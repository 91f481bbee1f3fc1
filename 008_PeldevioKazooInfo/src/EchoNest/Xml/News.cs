/*
 * Maps one news item of the artist profile, with its found date kept as raw text.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("news")]
    public class News
    {
        [XmlElement("url")]
        public string Url;
        [XmlElement("id")]
        public string Id;
        [XmlElement("date_found")]
        public string DateFound;
        [XmlElement("name")]
        public string Name;
        [XmlElement("summary")]
        public string Summary;
    }
}
