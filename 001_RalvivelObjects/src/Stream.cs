/*
 * Parses a playable stream description: its id comes from RalvivelObject.Id.FromJson applied to
 * the same token, and its url comes from the url key.
 */
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Stream : IStream
    {
        private static class Fields
        {
            public const string Url = "url";
        }

        public Stream(string id, string url)
        {
            Id  = id;
            Url = url;
        }

        public string Id { get; }
        
        public string Url { get; }
        
        public static IStream FromJson(JToken json)
        {
            if(json == null) { return null; }
            
            RalvivelObject.Id id = RalvivelObject.Id.FromJson(json);
            string surl   = json.Value<string>(Fields.Url);

            // Only the ItemId part of the parsed Id is kept.
            return new Stream(id.ItemId, surl);
        }
    }
}
