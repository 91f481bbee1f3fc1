/*
 * Maps the lfm root of a last.fm reply, with the status attribute, artist and error as separate
 * parts.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    /// <summary>
    /// Size text maps onto members in ascending order, with an empty attribute as Unknown, so
    /// comparing members compares sizes, as the profile image choice does.
    /// </summary>
    public enum ImageSize
    {
        [XmlEnum("")]
        Unknown,
        [XmlEnum("small")]
        Small,
        [XmlEnum("medium")]
        Medium,
        [XmlEnum("large")]
        Large,
        [XmlEnum("extralarge")]
        ExtraLarge,
        [XmlEnum("mega")]
        Mega
    }

    public enum StatusCode
    {
        [XmlEnum("ok")]
        Ok,
        [XmlEnum("failed")]
        Failed
    }

    [XmlRoot("lfm")]
    public class LastFmResponse
    {
        [XmlAttribute("status")]
        public StatusCode Status;
        [XmlElement("artist")]
        public Artist Artist;
        [XmlElement("error")]
        public Error Error;
    }
}
