/*
 * Maps the urls element of an artist profile, whose links sit one level deeper in a second urls
 * element inside it.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("urls")]
    public class Urls
    {
        /// <summary>
        /// NestedUrls is read from that inner element; its own XmlRoot applies only when it is the
        /// document root.
        /// </summary>
        [XmlElement("urls")]
        public NestedUrls NestedUrls;
    }

    [XmlRoot("urls")]
    public class NestedUrls
    {
        [XmlElement("official_url")]
        public string OfficialUrl;
        [XmlElement("lastfm_url")]
        public string LastFmUrl;
        [XmlElement("twitter_url")]
        public string TwitterUrl;
        [XmlElement("myspace_url")]
        public string MySpaceUrl;
        [XmlElement("wikipedia_url")]
        public string WikipediaUrl;
        [XmlElement("mb_url")]
        public string MusicBrainzUrl;
    }
}
