/*
 * Parses a listing, the container that holds browse results, and adds a HasContents helper for
 * callers. FromJson reads title, url, images and content.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects {
    internal class Listing : RalvivelObject,
                             IListing {
        private static class Fields {
            public const string Title   = "title";
            public const string Url     = "url";
            public const string Images  = "images";
            public const string Content = "content";
        }

        public const string kTypeString = "listing";

        internal Listing(Id id,
                         string title,
                         string url,
                         IReadOnlyList<IImage> images,
                         IRalvivelObjectCollection content) : base(id) {
            Title = title;
            Url = url;
            Images = images;
            Content = content;
        }

        public string Title { get; }

        public string Url { get; }

        public IReadOnlyList<IImage> Images { get; }

        public IRalvivelObjectCollection Content { get; }

        /// <summary>
        /// Aliases Content, so code that works through IBrowsableRalvivelObject sees the same
        /// collection.
        /// </summary>
        public IRalvivelObjectCollection BrowseContent => Content;

        public static IListing FromJson(Id id, JToken json) {
            if (json == null) { return null; }

            var images = json.ParseArrayOf(Fields.Images, Image.FromJson);
            var contents = RalvivelObjectCollection.FromJson(json[Fields.Content]);

            // A listing is built only when both the id and the parsed images list are non-null;
            // otherwise null is returned, so callers must check the result even for a non-null
            // token. Title, url and content may still be null.
            return id != null && images !=null 
                      ? new Listing(id,
                                    json.Value<string>(Fields.Title),
                                    json.Value<string>(Fields.Url),
                                    images,
                                    contents)
                      : (IListing) null;
        }
    }

    public static class ListingExtensions
    {
        /// <summary>
        /// True only for a non-null listing whose content has at least one entry; a null at any
        /// step of the chain yields false instead of throwing.
        /// </summary>
        public static bool HasContents(this IListing listing) => listing != null && listing.Content != null && listing.Content.Entries != null && listing.Content.Entries.Count > 0;         
    }
}
