/*
 * Builds an immutable place tag, a location on the world map, from JSON: title, url, the place
 * kind stored under the type key, and a content collection exposed as BrowseContent.
 * Radio.FromJson uses it for a station's place field.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Place : RalvivelObject,
                           IPlace
    {
        private static class Fields
        {
            public const string Title   = "title";
            public const string Url     = "url";
            public const string Type    = "type";
            public const string Content = "content";
        }
        
        internal const string kTypeString = "place";

        internal Place(Id id, string title, string url, string placeType, IRalvivelObjectCollection browseItems) : base(id)
        {
            Title        = title;
            Url          = url;
            PlaceType    = placeType;
            BrowseContent = browseItems;
        }

        public string Title { get; }
        
        public string Url { get; }
        
        public string PlaceType { get; }

        public IRalvivelObjectCollection BrowseContent { get; }

        /// <summary>
        /// Returns null for a null token. The type key here holds the place kind, not the object
        /// type, and its string is passed through unchanged as PlaceType. The content collection is
        /// parsed first and handed to the constructor as is.
        /// </summary>
        public static IPlace FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }
            
            IRalvivelObjectCollection contents = RalvivelObjectCollection.FromJson(json[Fields.Content]);

            return new Place(id,
                             json.Value<string>(Fields.Title),
                             json.Value<string>(Fields.Url),
                             json.Value<string>(Fields.Type),
                             contents);
        }
    }
}
