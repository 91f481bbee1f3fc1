/*
 * Maps a last.fm bio block; only the summary is read, and Text returns it as the biography text.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    public class Bio : IBiography
    {
        [XmlElement("summary")]
        public string Summary;
        [XmlIgnore]
        public string Text { get { return Summary; } }

        public override string ToString()
        {
            return "Bio { Summary: " + Summary + " }";
        }
    }
}
