/*
 * Maps one biography entry; Truncated is parsed as an XML boolean, and an absent element leaves it
 * false.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("biography")]
    public class Biography
    {
        [XmlElement("text")]
        public string Text;
        [XmlElement("site")]
        public string Site;
        [XmlElement("url")]
        public string Url;
        [XmlElement("license")]
        public License License;
        [XmlElement("truncated")]
        public bool Truncated;
    }
}
