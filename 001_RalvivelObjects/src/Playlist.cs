/*
 * Builds an immutable playlist from JSON: title, url, images, actions, a track count taken from
 * the size key and a tracks collection taken from the content key. The tracks collection doubles
 * as BrowseContent, so browsing a playlist walks its tracks.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Playlist : RalvivelObject,
                              IPlaylist
    {
        public static class Fields
        {
            public const string Title          = "title";
            public const string Url            = "url";
            public const string Images         = "images";
            /// <summary>
            /// Tracks live under the content key, the same key that other browsable objects use for
            /// their children.
            /// </summary>
            public const string Tracks         = "content";
            public const string Actions        = "actions";
            public const string NumberOfTracks = "size";
        }

        public const string kTypeString = "playlist";

        /// <summary>
        /// The count arrives as int so that negative values can be caught: they are clamped to 0
        /// before the cast to uint. For example, -3 becomes 0 and 12 stays 12, so a negative size
        /// never wraps into a huge unsigned number.
        /// </summary>
        internal Playlist(Id                       id,
                          string                   title,
                          string                   url,
                          int                      numberOfTracks,
                          IReadOnlyList<IImage>    images,
                          IRalvivelObjectCollection tracks,
                          IReadOnlyList<IAction>   actions) : base(id)
        {
            Title          = title;
            Url            = url;
            Images         = images;
            Tracks         = tracks;
            Actions        = actions;
            NumberOfTracks = (uint)(numberOfTracks >= 0 ? numberOfTracks : 0);
        }

        public string Title { get; }
        
        public string Url { get; }

        public uint NumberOfTracks { get; }
        
        public IReadOnlyList<IImage> Images { get; }

        public IRalvivelObjectCollection Tracks { get; }
        
        public IReadOnlyList<IAction> Actions { get; }

        public IRalvivelObjectCollection BrowseContent => Tracks;

        /// <summary>
        /// Returns null for a null token. A missing size key reads as 0 through Value&lt;int&gt;,
        /// and absent title or url keys leave those properties null.
        /// </summary>
        public static IPlaylist FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }

            return new Playlist(id,
                                json.Value<string>(Fields.Title),
                                json.Value<string>(Fields.Url),
                                json.Value<int>(Fields.NumberOfTracks),
                                json.ParseArrayOf(Fields.Images, Image.FromJson),
                                RalvivelObjectCollection.FromJson(json[Fields.Tracks]),
                                json.ParseArrayOf(Fields.Actions, Action.FromJson));
        }
    }
}
