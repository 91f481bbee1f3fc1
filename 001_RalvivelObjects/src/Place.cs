/*
 * Reads a place (title, url, images and browsable content) from JSON, sharing the parsing helpers
 * of the other container types. LoadFromJson reaches the overload that takes an Id; the token-only
 * overload derives the Id itself.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Place : RalvivelObject, IPlace
    {
        public const string kTypeString = "place";

        private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Content = "content";
        }


        internal Place(
            Id id,
            string title,
            string url,
            IReadOnlyList<IImage> images,
            IRalvivelObjectCollection browseItems)
            : base(id)
        {
            Title = title;
            Url = url;
            Images = images;
            BrowseContent = browseItems;
        }


        #region To / From
        public static IPlace FromJson(JToken json)
        {
            var id = RalvivelObject.Id.FromJson(json);
            // Id.FromJson always builds an Id, so this always delegates. With a null token the
            // result is still null, from the overload below.
            return id != null ? FromJson(id, json) : null;
        }

        public static IPlace FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            var images = json.ParseArrayOf<IImage>(Fields.Images, Image.FromJson);
            // A content collection with any entry that parses to null is itself null, so
            // BrowseContent can be null even when the key exists.
            var content = RalvivelObjectCollection.FromJson(json[Fields.Content]);
            var url = json.Value<string>(Fields.Url);

            return new Place(id, title, url, images, content);
        }
        #endregion


        #region IPlace
        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<IImage> Images { get; }
        public IRalvivelObjectCollection BrowseContent { get; }
        #endregion
    }
}
