/*
 * Parses a radio network object from JSON into an immutable INetwork with a name, a description
 * and images. Radio.FromJson collects these objects from the first listing in a station's content.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects {
    internal class Network : RalvivelObject,
                             INetwork {
        public const string kTypeString = "network";

        private static class Fields {
            public const string Title = "title";
            public const string Description = "description";
            public const string Images = "images";
        }

        /// <summary>
        /// Private constructor, so instances are created only through FromJson.
        /// </summary>
        private Network(Id id,
                        string name,
                        string description,
                        IReadOnlyList<IImage> images) : base(id) {
            Name = name;
            Description = description;
            Images = images;
        }

        public string Name { get; }

        public string Description { get; }

        public IReadOnlyList<IImage> Images { get; }

        /// <summary>
        /// The JSON title key feeds the Name property, so the key and the property names differ. A
        /// null token returns null.
        /// </summary>
        public static INetwork FromJson(Id id, JToken json) {
            if (json == null) {
                return null;
            }

            return new Network(id,
                               json.Value<string>(Fields.Title),
                               json.Value<string>(Fields.Description),
                               json.ParseArrayOf(Fields.Images, Image.FromJson)
            );
        }
    }
}
