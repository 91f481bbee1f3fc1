/*
 * Parses a listing, a titled container with images and a browsable content collection.
 * IsRootListing treats the listing whose item id is index as the root.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Listing : RalvivelObject, IListing
    {
        public const string kTypeString = "listing";

        private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Content = "content";
        }


        internal Listing(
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


        #region IListing
        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<IImage> Images { get; }
        public IRalvivelObjectCollection BrowseContent { get; }
        #endregion


        #region From
        public static IListing FromJson(JToken json)
        {
            // The unqualified Id here resolves to the same nested RalvivelObject.Id that the
            // sibling classes name in full.
            var id = Id.FromJson(json);
            return id != null ? FromJson(id, json) : null;
        }

        public static IListing FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);
            var images = json.ParseArrayOf<IImage>(Fields.Images, Image.FromJson);
            // Content is null when the key is absent or when an entry loads as null, for example
            // an entry whose id type is unrecognised.
            var content = RalvivelObjectCollection.FromJson(json[Fields.Content]);

            return new Listing(id, title, url, images, content);
        }
        #endregion
    }
}
