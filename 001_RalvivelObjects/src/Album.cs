/*
 * Builds an album from JSON: its title, url, release date, track count, images, artist, actions
 * and a collection of tracks, each nested part handed to its own parser. The constructor links
 * every track entry back to this album, so every entry in the collection must really be a track.
 * BrowseContent returns the same track collection, so an album can be browsed like the other
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Album : RalvivelObject, IAlbum
    {
        public const string kTypeString = "album";

        public static new class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Tracks = "content";
            public const string Artist = "artist";
            public const string Actions = "actions";
            public const string ReleaseDate = "release";
            public const string NumberOfTracks = "size";
        }



        internal Album(
            Id id,
            string title,
            string url,
            Nullable<DateTime> releaseDate,
            int numberOfTracks,
            IReadOnlyList<IImage> images,
            IArtist artist,
            IRalvivelObjectCollection tracks,
            IReadOnlyList<IAction> actions)
            : base(id)
        {
            Title = title;
            Url = url;
            Images = images;
            Artist = artist;
            Actions = actions;

            ReleaseDate = releaseDate;
            // A negative size is clamped to zero before the cast to uint, so -1 becomes 0 and 12
            // stays 12. A missing size key reads as 0 through Value<int>.
            NumberOfTracks = (uint)(numberOfTracks >= 0 ? numberOfTracks : 0);

            // A null collection is treated as empty, so the loop is skipped and Tracks stays null.
            // For any entry whose id type is not track, AsTrack throws InvalidCastException, so
            // one stray entry aborts the whole album.
            var tracksEnumerable = tracks?.Entries ?? Enumerable.Empty<IRalvivelObject>();

            // Set the album reference on all our tracks
            foreach (var trackObj in tracksEnumerable)
                trackObj.AsTrack().Album = this;
            
            Tracks = tracks;
        }


        #region IAlbum
        public string Title { get; }
        public string Url { get; }
        public Nullable<DateTime> ReleaseDate { get; }
        public uint NumberOfTracks { get; }
        public IReadOnlyList<IImage> Images { get; }
        public IArtist Artist { get; }
        public IRalvivelObjectCollection Tracks { get; }
        public IReadOnlyList<IAction> Actions { get; }


        public IRalvivelObjectCollection BrowseContent => Tracks;
        #endregion


        #region From
        /// <summary>
        /// Derives the Id from the same token and delegates. A null token still produces an Unknown
        /// Id, and the second overload then returns null.
        /// </summary>
        public static IAlbum FromJson(JToken json)
        {
            var id = RalvivelObject.Id.FromJson(json);
            return id != null ? FromJson(id, json) : null;
        }

        public static IAlbum FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var title = json.Value<string>(Fields.Title);
            var url = json.Value<string>(Fields.Url);
            var release = DateTimeHelpers.ParseApiDateTime(json.Value<string>(Fields.ReleaseDate));
            var numberOfTracks = json.Value<int>(Fields.NumberOfTracks);
            // Images and actions are all-or-nothing. If any element parses to null the whole list
            // is null, while a missing key gives an empty list.
            var images = json.ParseArrayOf(Fields.Images, Ralvivel.Objects.Image.FromJson);
            var artist = Ralvivel.Objects.Artist.FromJson(json[Fields.Artist]);
            var tracks = RalvivelObjectCollection.FromJson(json[Fields.Tracks]);
            var actions = json.ParseArrayOf(Fields.Actions, Action.FromJson);

            return new Album(id, title, url, release, numberOfTracks, images, artist, tracks, actions);
        }
        #endregion
    }
}
