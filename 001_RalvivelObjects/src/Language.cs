/*
 * Builds an immutable language tag from a JSON object: title, url, the ISO code stored under the
 * iso key, and a content collection that becomes BrowseContent. Radio.FromJson calls it with the
 * station's language field.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Language : RalvivelObject,
                              ILanguage
    {
        private static class Fields
        {
            public const string Title   = "title";
            public const string Url     = "url";
            public const string ISO     = "iso";
            public const string Content = "content";
        }
        
        internal const string kTypeString = "language";

        internal Language(Id                       id,
                          string                   title,
                          string                   url,
                          string                   isoCode,
                          IRalvivelObjectCollection browseItems) : base(id)
        {
            Title         = title;
            Url           = url;
            ISOCode        = isoCode;
            BrowseContent = browseItems;
        }

        public string Title { get; }
        
        public string Url { get; }
        
        public string ISOCode { get; }

        public IRalvivelObjectCollection BrowseContent { get; }

        /// <summary>
        /// Returns null for a null token. The content collection is parsed first and passed on
        /// unchanged, so a language without a content key gets whatever
        /// RalvivelObjectCollection.FromJson returns for a null token. Absent title, url or iso
        /// keys leave those properties null.
        /// </summary>
        public static ILanguage FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }
            
            IRalvivelObjectCollection contents = RalvivelObjectCollection.FromJson(json[Fields.Content]);

            return new Language(id,
                                json.Value<string>(Fields.Title),
                                json.Value<string>(Fields.Url),
                                json.Value<string>(Fields.ISO),
                                contents);
        }
    }
}
