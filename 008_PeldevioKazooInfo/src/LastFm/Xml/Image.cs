/*
 * Maps one last.fm image element, with the size from the attribute and the url from the text; Uri
 * builds a new Uri on each read and throws on a null or malformed url.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    public class Image : IImage
    {
        [XmlAttribute("size")]
        public ImageSize Size;
        [XmlText]
        public string Url;
        [XmlIgnore]
        public Uri Uri { get { return new Uri(Url); } }

        public override string ToString()
        {
            return "Image { size: " + Size.ToString() + ", Url: " + Url + " }";
        }
    }
}
