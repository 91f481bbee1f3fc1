/*
 * Parses a directory entry, which carries only a title, url and images and has no browsable
 * content of its own. Its FromJson takes an Id the central dispatcher has already parsed.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Directory : RalvivelObject, IDirectory
    {
        public const string kTypeString = "directory";

        private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
        }


        internal Directory(Id id, string title, string url, IReadOnlyList<IImage> images)
            : base(id)
        {
            Title = title;
            Url = url;
            Images = images;
        }


        #region IDirectory
        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<IImage> Images { get; }
        #endregion


        #region From
        public static IDirectory FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);
            // Images can be in three states: null if any element parses to null, empty if the key
            // is missing, or filled otherwise.
            var images = json.ParseArrayOf<IImage>(Fields.Images, Image.FromJson);

            return new Directory(id, title, url, images);
        }
        #endregion
    }
}
