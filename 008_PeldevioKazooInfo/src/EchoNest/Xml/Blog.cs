/*
 * Maps one blog entry of the artist profile; both dates are kept as the raw text from the
 * response, not parsed into date values.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("blog")]
    public class Blog
    {
        [XmlElement("name")]
        public string Name;
        [XmlElement("url")]
        public string Url;
        [XmlElement("date_posted")]
        public string DatePosted;
        [XmlElement("date_found")]
        public string DateFound;
        [XmlElement("summary")]
        public string Summary;
        [XmlElement("id")]
        public string Id;
    }
}
