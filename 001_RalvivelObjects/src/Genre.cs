/*
 * Parses a genre into its title, url, images and a browsable content collection. The one-argument
 * FromJson reads the Id from the token itself, and the two-argument one accepts an Id the central
 * dispatcher has already read; both end in the same field reads.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Genre : RalvivelObject, IGenre
    {
        public const string kTypeString = "genre";

        private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Content = "content";
        }


        internal Genre(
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
        public static IGenre FromJson(JToken json)
        {
            var id = RalvivelObject.Id.FromJson(json);
            // Id.FromJson always returns an Id, so this delegates every time. A null token then
            // yields null from the second overload.
            return id != null ? FromJson(id, json) : null;
        }

        public static IGenre FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            // Images are null if any element parses to null and empty if the key is missing.
            // Content is null when it is absent.
            var images = json.ParseArrayOf<IImage>(Fields.Images, Image.FromJson);
            var content = RalvivelObjectCollection.FromJson(json[Fields.Content]);
            var url = json.Value<string>(Fields.Url);

            return new Genre(id, title, url, images, content);
        }
        #endregion


        #region IGenre
        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<IImage> Images { get; }
        public IRalvivelObjectCollection BrowseContent { get; }
        #endregion
    }

}
