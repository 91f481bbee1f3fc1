/*
 * Turns one JSON image object into an immutable IImage holding its url, width and height.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Image : IImage
    {
        private static class Fields
        {
            public const string Url    = "url";
            public const string Width  = "width";
            public const string Height = "height";
        }
        
        /// <summary>
        /// Private, so FromJson is the only way to create an Image.
        /// </summary>
        private Image(string url, uint width, uint height)
        {
            Url    = url;
            Width  = width;
            Height = height;
        }
        
        public string Url { get; }

        public uint Width { get; }

        public uint Height { get; }

        /// <summary>
        /// A null token returns null rather than an image; a missing width or height key yields 0
        /// through Value&lt;uint&gt;.
        /// </summary>
        public static IImage FromJson(JToken json)
        {
            if(json == null) { return null; }

            return new Image(json.Value<string>(Fields.Url),
                             json.Value<uint>(Fields.Width),
                             json.Value<uint>(Fields.Height));
        }
    }
}
