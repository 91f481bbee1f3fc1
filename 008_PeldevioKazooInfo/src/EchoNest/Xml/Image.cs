/*
 * Maps one image entry of an Echo Nest profile. Uri builds a new Uri from Url on each read, so a
 * null or malformed Url throws there, not during deserialization.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("image")]
    public class Image : IImage
    {
        [XmlElement("url")]
        public string Url;
        [XmlElement("width")]
        public int Width;
        [XmlElement("height")]
        public int Height;
        [XmlElement("aspect_ratio")]
        public double AspectRatio;
        [XmlElement("verified")]
        public bool Verified;
        [XmlElement("license")]
        public License License;

        [XmlIgnore]
        public bool Valid { get; private set; }
        /// <summary>
        /// The object initializer runs after the default constructor, which sets Valid true for
        /// every other instance, including serializer-made ones.
        /// </summary>
        public static Image Invalid()
        {
            return new Image()
            {
                Valid = false
            };
        }

        public Image() : base()
        {
            Valid = true;
        }

        [XmlIgnore]
        public Uri Uri { get { return new Uri(Url); } }
    }
}
