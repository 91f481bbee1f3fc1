/*
 * Parses an artist into its title, url, images, actions and a browsable content collection,
 * reusing the image, action and collection parsers. Two FromJson overloads let a caller pass
 * either a bare token or an Id the central dispatcher has already read.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Artist : RalvivelObject, IArtist
    {
        public const string kTypeString = "artist";

        public static new class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Content = "content";
            public const string Actions = "actions";
        }


        internal Artist(Id id,
            string title,
            string url,
            IReadOnlyList<IImage> images,
            IRalvivelObjectCollection browseItems,
            IReadOnlyList<IAction> actions)
            : base(id)
        {
            Title = title;
            Url = url;
            Images = images;
            BrowseContent = browseItems;
            Actions = actions;
        }


        #region IArtist
        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<IImage> Images { get; }
        public IReadOnlyList<IAction> Actions { get; }
        public IRalvivelObjectCollection BrowseContent { get; }
        #endregion


        #region From
        /// <summary>
        /// Used when an artist is nested inside another object, such as an album's artist key. A
        /// missing key passes null here, which ends in a null artist.
        /// </summary>
        public static IArtist FromJson(JToken json)
        {
            var id = RalvivelObject.Id.FromJson(json);
            return id != null ? FromJson(id, json) : null;
        }

        public static IArtist FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);
            var images = json.ParseArrayOf(Fields.Images, Image.FromJson);
            // Content is null when the key is absent or when any entry in it loads as null, so
            // BrowseContent must be null-checked before use.
            var content = RalvivelObjectCollection.FromJson(json[Fields.Content]);
            var actions = json.ParseArrayOf(Fields.Actions, Action.FromJson);

            return new Artist(id, title, url, images, content, actions);
        }
        #endregion
    }
}
