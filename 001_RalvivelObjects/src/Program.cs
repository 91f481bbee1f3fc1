/*
 * Parses a linear program, content played without choosing the next track, from JSON into an
 * immutable IProgram with a title, url, images, actions and a skip flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Program : RalvivelObject,
                             IProgram
    {
        private static class Fields
        {
            public const string Title   = "title";
            public const string Images  = "images";
            public const string Url     = "url";
            public const string Actions = "actions";
            /// <summary>
            /// Only the presence of this key matters; its value is never read.
            /// </summary>
            public const string Skip    = "skip";
        }

        public const string kTypeString = "program";

        internal Program(Id id, string title, string url, bool hasFixedNumberOfSkips,
                         IReadOnlyList<IImage> images, IReadOnlyList<IAction> actions) : base(id)
        {
            Title                = title;
            Url                  = url;
            HasFixedNumberOfSkips = hasFixedNumberOfSkips;
            Images               = images;
            Actions              = actions;
        }

        public string Title { get; }
        
        public string Url { get; }
        
        public bool HasFixedNumberOfSkips { get; }

        public IReadOnlyList<IImage> Images { get; }
        
        public IReadOnlyList<IAction> Actions { get; }

        public static IProgram FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }

            // Returns null for a null token. HasFixedNumberOfSkips is true whenever the skip key
            // exists, even if its value is 0 or JSON null, because the indexer then returns a
            // token and not null. It is false only when the key is absent. For example, a body
            // with "skip": 0 gives true.
            var skip = json[Fields.Skip];
            var hasFixedNumberOfSkips = skip != null;
            
            return new Program(id,
                               json.Value<string>(Fields.Title),
                               json.Value<string>(Fields.Url),
                               hasFixedNumberOfSkips,
                               json.ParseArrayOf(Fields.Images, Image.FromJson),
                               json.ParseArrayOf(Fields.Actions, Action.FromJson));
        }
    }
}
