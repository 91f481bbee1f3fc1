/*
 * Maps the artist element of an Echo Nest response; only Images is read by the artist query, which
 * checks it for null or empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [XmlRoot("artist")]
    public class ArtistElement
    {
        [XmlElement("id")]
        public string Id;
        [XmlElement("name")]
        public string Name;
        /// <summary>
        /// Each list comes from a wrapper element holding repeated items; when the wrapper is
        /// absent the list stays null.
        /// </summary>
        [XmlArray("biographies")]
        [XmlArrayItem("biography")]
        public List<Biography> Biographies;
        [XmlArray("blogs")]
        [XmlArrayItem("blog")]
        public List<Blog> Blogs;
        [XmlArray("news")]
        [XmlArrayItem("news")]
        public List<News> News;
        [XmlArray("reviews")]
        [XmlArrayItem("review")]
        public List<Review> Reviews;
        [XmlArray("images")]
        [XmlArrayItem("image")]
        public List<Image> Images;
        [XmlElement("urls")]
        public Urls Urls;
    }
}
