/*
 * Maps the artist element of a last.fm reply; images are repeated image elements directly under
 * it, with no wrapper.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    [XmlRoot("artist")]
    public class Artist
    {
        [XmlElement("image")]
        public List<Image> Images;
        [XmlElement("bio")]
        public Bio Biography;
    }
}
