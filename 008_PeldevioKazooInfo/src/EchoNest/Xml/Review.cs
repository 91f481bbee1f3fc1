/*
 * Maps one review of the artist profile; the image address and dates stay plain strings, so
 * nothing here checks that they are valid.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("review")]
    public class Review
    {
        [XmlElement("name")]
        public string Name;
        [XmlElement("url")]
        public string Url;
        [XmlElement("summary")]
        public string Summary;
        [XmlElement("date_found")]
        public string DateFound;
        [XmlElement("image_url")]
        public string ImageUrl;
        [XmlElement("release")]
        public string Release;
        [XmlElement("id")]
        public string Id;
    }
}
