/*
 * Builds a track from JSON: title, url, images, streams, actions, duration in seconds, and nested
 * album and artist objects parsed by Album.FromJson and Artist.FromJson from their own
 * sub-objects. All properties are read-only except Album.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ralvivel.Objects
{
    internal class Track : RalvivelObject,
                           ITrack
    {
        public static class Fields
        {
            public const string Title    = "title";
            public const string Url      = "url";
            public const string Images   = "images";
            public const string Duration = "duration";
            public const string Album    = "album";
            public const string Artist   = "artist";
            public const string Actions  = "actions";
            public const string Streams  = "streams";
        }
        
        public const string kTypeString = "track";
        
        /// <summary>
        /// Stores each argument unchanged; album and artist are whatever the nested parsers
        /// returned.
        /// </summary>
        internal Track(Id id, string title, string url, IReadOnlyList<IImage> images, IReadOnlyList<IStream> streams, IAlbum album, IArtist artist, uint duration, IReadOnlyList<IAction> actions) : base(id)
        {
            Title   = title;
            Url     = url;
            Images  = images;
            Streams = streams;
            Album   = album;
            Artist  = artist;
            Duration = duration;
            Actions  = actions;
        }

        public string Title { get; }
        
        public string Url { get; }
        
        public IReadOnlyList<IImage> Images { get; }
        
        public IReadOnlyList<IStream> Streams { get; }
        
        public IReadOnlyList<IAction> Actions { get; }

        public uint Duration { get; }
        
        /// <summary>
        /// The only settable property, as ITrack requires, so the album can be replaced after
        /// parsing.
        /// </summary>
        public IAlbum Album { get; set; }
        
        public IArtist Artist { get; }
        
        /// <summary>
        /// Returns null for a null token. Album and Artist are parsed by a FromJson that takes only
        /// the sub-object, so unlike the other objects here their id is not supplied by this
        /// caller. A missing duration key gives 0.
        /// </summary>
        public static ITrack FromJson(Id id, JToken json)
        {
            if(json == null)
            { return null; }

            return new Track(id,
                             json.Value<string>(Fields.Title),
                             json.Value<string>(Fields.Url),
                             json.ParseArrayOf(Fields.Images, Image.FromJson),
                             json.ParseArrayOf(Fields.Streams, Stream.FromJson),
                             Ralvivel.Objects.Album.FromJson(json[Fields.Album]), 
                             Ralvivel.Objects.Artist.FromJson(json[Fields.Artist]), 
                             json.Value<uint>(Fields.Duration),
                             json.ParseArrayOf(Fields.Actions, Action.FromJson));
        }
    }
}
