/*
 * Playlist data shaped for JSON, plus a Newtonsoft converter that builds it. The converter makes a
 * Playlist wherever an IPlaylist is expected and lets the base class fill it. It then copies every
 * track into a Track that points back at that playlist, as the copy constructor also does.
 * Equality and hash code depend only on Id, so two playlists with the same Id but different
 * contents compare equal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyreTro.Os.App;

namespace telreRen
{
    internal class PlaylistConvertor : CustomCreationConverter<IPlaylist>
    {
        public override IPlaylist Create(Type objectType)
        {
            return new Playlist();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Create above supplies a Playlist, and base.ReadJson fills it from the JSON.
            Playlist p = base.ReadJson(reader, objectType, existingValue, serializer) as Playlist;

            // Make tracks    
            var tracks = new List<ITrack>();

            foreach (var t in p.Tracks)
            {
                // Each track is copied into a Track whose Playlist is the object just read.
                tracks.Add(new Track(t) { Playlist = p });
            }

            p.Tracks = tracks;
            return p;
        }
    }

    /**
     * Defines data for a playlist. This object is made serializable with JSON.
     */
    public class Playlist : IPlaylist
    {
        /// <summary>
        /// This field is static and writable, and new playlists take its value as their Version.
        /// </summary>
        public static Version kCurrentVersion = new Version(2, 0);

        public Playlist()
        {
            // Set defaults
            Id = Guid.NewGuid().ToString();
            // Each new playlist gets a random Id and UpdateId; Created and LastModified use local
            // time.
            UpdateId = Guid.NewGuid().ToString();
            Created = DateTime.Now;
            LastModified = DateTime.Now;
            Position = 0;
            Tracks = new List<ITrack>();
            Version = kCurrentVersion;
        }

        public Playlist(IPlaylist aPlaylist)
        {
            // Copy over data
            Id = aPlaylist.Id;
            UpdateId = aPlaylist.UpdateId;
            Created = aPlaylist.Created;
            LastModified = aPlaylist.LastModified;
            Position = aPlaylist.Position;
            // The copy shares the source's MediaDatum, while its tracks are rebuilt as new Track
            // objects owned by the copy.
            MediaDatum = aPlaylist.MediaDatum;

            // Make tracks
            var tracks = new List<ITrack>();

            foreach (var t in aPlaylist.Tracks)
            {
                tracks.Add(new Track(t) { Playlist = this });
            }

            Tracks = tracks;
            Version = aPlaylist.Version;
        }

        public string Id { get; set; }

        public string UpdateId { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastModified { get; set; }

        [JsonConverter(typeof(VersionJsonConverter))]
        public Version Version { get; set; }

        public uint Position { get; set; }

        [JsonConverter(typeof(MediaDatumJsonConverter))]
        public IMediaDatum MediaDatum { get; set; }

        public IEnumerable<ITrack> Tracks { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is IPlaylist)
            {
                var p = (IPlaylist)obj;
                return p.Id == Id;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // This throws if Id is null; it matches Equals, so hashed collections group playlists
            // by Id.
            return Id.GetHashCode();
        }
    }
}
