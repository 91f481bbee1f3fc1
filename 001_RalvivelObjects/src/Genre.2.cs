/*
 * Builds an immutable genre node from one JSON object of a service reply. FromJson reads the
 * title, url, images, content and actions keys named in Fields, turns images and actions into
 * lists through Image.FromJson and Action.FromJson, and hands everything to the constructor. The
 * parsed content collection becomes BrowseContent, so a genre can be browsed through
 * IBrowsableRalvivelObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Genre : RalvivelObject,
                           IGenre
    {
        /// <summary>
        /// Key names of the genre JSON object; the class is public, so other code can refer to the
        /// same keys.
        /// </summary>
        public static class Fields
        {
            public const string Title   = "title";
            public const string Url     = "url";
            public const string Images  = "images";
            public const string Content = "content";
            public const string Actions = "actions";
        }

        public const string kTypeString = "genre";

        /// <summary>
        /// Stores each argument unchanged, with no null checks, so null lists or a null collection
        /// stay null.
        /// </summary>
        internal Genre(Id                       id,
                       string                   title,
                       string                   url,
                       IReadOnlyList<IImage>    images,
                       IRalvivelObjectCollection browseItems,
                       IReadOnlyList<IAction>   actions) : base(id)
        {
            Title        = title;
            Url          = url;
            Images       = images;
            BrowseContent = browseItems;
            Actions      = actions;
        }

        public string Title { get; }
        
        public string Url { get; }
        
        public IReadOnlyList<IImage> Images { get; }
        
        public IReadOnlyList<IAction> Actions { get; }

        public IRalvivelObjectCollection BrowseContent { get; }

        /// <summary>
        /// Returns null for a null token. A missing title or url key leaves that property null,
        /// because Value&lt;string&gt; yields null for an absent key instead of throwing.
        /// </summary>
        public static IGenre FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }
            
            // The content collection is parsed before the object is built. It stays null or empty
            // when the reply has no content field, depending on RalvivelObjectCollection.
            IRalvivelObjectCollection contents = RalvivelObjectCollection.FromJson(json[Fields.Content]);

            
            return new Genre(id,
                             json.Value<string>(Fields.Title),
                             json.Value<string>(Fields.Url),
                             json.ParseArrayOf(Fields.Images, Image.FromJson),
                             contents, 
                             json.ParseArrayOf(Fields.Actions, Action.FromJson));
        }
    }
}
