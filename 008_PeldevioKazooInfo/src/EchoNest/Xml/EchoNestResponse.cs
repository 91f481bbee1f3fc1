/*
 * Root of an Echo Nest reply: a status block plus the artist element, either of which is left null
 * when absent.
 */
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("response")]
    public class EchoNestResponse
    {
        [XmlElement("status")]
        public Status Status;
        [XmlElement("artist")]
        public ArtistElement Artist;
    }
}
