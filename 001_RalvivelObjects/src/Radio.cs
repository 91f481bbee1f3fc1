/*
 * Parses a radio station from JSON into an immutable IRadio. Most fields are read directly, while
 * place and language are parsed as nested objects through Place.FromJson and Language.FromJson.
 * Networks have no field of their own: FromJson takes them from the first entry of the content
 * collection when that entry is a listing, and keeps only the Network items it holds.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects {
    internal class Radio : RalvivelObject,
                           IRadio {
        private static class Fields {
            public const string Title = "title";
            public const string Images = "images";
            public const string Url = "url";
            public const string Actions = "actions";
            public const string Description = "description";
            public const string Slogan = "slogan";
            public const string Language = "language";
            public const string Place = "place";
            public const string Streams = "streams";
            public const string Content = "content";
        }

        public const string kTypeString = "radio";

        /// <summary>
        /// Stores each argument as given; when FromJson builds the station, networks is the list it
        /// created and is never null.
        /// </summary>
        internal Radio(
            Id id,
            string title,
            string url,
            string slogan,
            string description,
            IReadOnlyList<IImage> images,
            IReadOnlyList<IAction> actions,
            IPlace place,
            ILanguage language,
            IReadOnlyList<IStream> streams,
            IReadOnlyList<INetwork> networks
        ) : base(id) {
            Title = title;
            Url = url;
            Slogan = slogan;
            Description = description;
            Images = images;
            Actions = actions;
            Place = place;
            Language = language;
            Streams = streams;
            Networks = networks;
        }

        public string Title { get; }

        public string Url { get; }

        public string Slogan { get; }

        public string Description { get; }

        public IReadOnlyList<IImage> Images { get; }

        public IReadOnlyList<IAction> Actions { get; }

        public IPlace Place { get; }

        public ILanguage Language { get; }

        public IReadOnlyList<IStream> Streams { get; }

        public IReadOnlyList<INetwork> Networks { get; }

        /// <summary>
        /// Returns null for a null token. Place and language read their ids from their own JSON.
        /// </summary>
        public static IRadio FromJson(Id id, JToken json) {
            if (json == null) {
                return null;
            }

            // Starts empty, so a station with no content, or whose first content entry is not a
            // listing, still gets an empty, non-null Networks list.
            var networks = new List<INetwork>();

            var contents = RalvivelObjectCollection.FromJson(json[Fields.Content]);

            // Only the first entry is inspected; later entries, even other listings, are ignored.
            if (contents != null && contents.Entries.Count > 0) {
                var firstItem = contents.Entries[0];

                if (firstItem.Is(ERalvivelObjectType.Listing)) {
                    // The null-conditional operator gives null when the listing has no Content,
                    // which the next check catches. Items of other types in that listing are
                    // skipped.
                    var content = firstItem.AsListing().Content?.Entries;

                    if (content != null) {
                        foreach (var contentItem in content) {
                            if (contentItem.Is(ERalvivelObjectType.Network)) {
                                networks.Add(contentItem.AsNetwork());
                            }
                        }
                    }
                }
            }

            // The content collection is used only to find networks; it is not stored on the
            // station.
            return new Radio(
                id, json.Value<string>(Fields.Title), json.Value<string>(Fields.Url), json.Value<string>(Fields.Slogan),
                json.Value<string>(Fields.Description), json.ParseArrayOf(Fields.Images, Image.FromJson),
                json.ParseArrayOf(Fields.Actions, Action.FromJson), Ralvivel.Objects.Place.FromJson(Id.FromJson(json[Fields.Place]), json[Fields.Place]),
                Ralvivel.Objects.Language.FromJson(Id.FromJson(json[Fields.Language]), json[Fields.Language]), json.ParseArrayOf(Fields.Streams, Stream.FromJson), networks);
        }
    }
}
