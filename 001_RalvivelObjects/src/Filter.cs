/*
 * Parses a filter: a titled, addressable object whose browsable collection is read from the
 * content key, using an Id supplied by the central dispatcher.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Filter : RalvivelObject, IFilter
    {
        internal const string kTypeString = "filter";

        private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Content = "content";
        }


        internal Filter(
            Id id,
            string title,
            string url,
            IRalvivelObjectCollection browseItems)
            : base(id)
        {
            Title = title;
            Url = url;

            BrowseContent = browseItems;
        }


        #region IFilter
        public string Title { get; }
        public string Url { get; }
        public  IRalvivelObjectCollection BrowseContent { get; }
        #endregion


        #region To / From
        public static IFilter FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            // Each read is independent, so reading content first has no effect on the result.
            // Content is null when the key is absent or when any entry loads as null.
            var content = RalvivelObjectCollection.FromJson(json[Fields.Content]);
            
            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);

            return new Filter(id, title, url, content);
        }
        #endregion
    }
}
