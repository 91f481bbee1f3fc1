/*
 * A concrete track that Json.NET can create and fill. Its id, position and media datum are
 * serialized, while the owning playlist is skipped and the version and timestamps are read from
 * that playlist.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using CyreTro.Os.App;

namespace telreRen
{
    // Used for serialisation
    public class Track : ITrack
    {

        /// <summary>
        /// Leaves Id and Playlist unset for deserialization, so Playlist must be assigned before
        /// any playlist-backed property is read.
        /// </summary>
        internal Track()
        {
        }
        
        /// <summary>
        /// Gives a new track a fresh GUID id at position zero of the given playlist.
        /// </summary>
        public Track(IPlaylist aPlaylist)
        {
            Id = Guid.NewGuid().ToString();
            Playlist = aPlaylist;
            Position = 0;
        }
        
        /// <summary>
        /// Shares the source track's playlist and media datum objects rather than copying them.
        /// </summary>
        public Track(ITrack aTrack)
        {
            Id = aTrack.Id;
            Position = aTrack.Position;
            Playlist = aTrack.Playlist;
            MediaDatum = aTrack.MediaDatum;
        }
        
        public String Id { get; set; }

        public UInt32 Position { get; set; }
        
        [JsonIgnore]
        public Version Version
        {
            get
            {
                Do.Assert(Playlist != null);
                return Playlist.Version;
            }
        }
        
        [JsonIgnore]
        public DateTime Created
        {
            get
            {
                Do.Assert(Playlist != null);
                return Playlist.Created;
            }
        }
        
        [JsonIgnore]
        public DateTime LastModified
        {
            get
            {
                Do.Assert(Playlist != null);
                return Playlist.LastModified;
            }
        }
        
        [JsonIgnore]
        public String UpdateId
        {
            get
            {
                Do.Assert(Playlist != null);
                return Playlist.UpdateId;
            }
        }
        
        [JsonIgnore]
        public IPlaylist Playlist { get; set; }
        
        /// <summary>
        /// Written through MediaDatumJsonConverter, whose static tag manager must be set before
        /// reading.
        /// </summary>
        [JsonConverter(typeof(MediaDatumJsonConverter))]
        public IMediaDatum MediaDatum { get; set; }
        
        public override bool Equals(Object obj)
        {
            // Compare based on IDs only - this is used in the playlist code so that we can find out whether
            // tracks are equal after they've been serialised and deserialised, without actually needing to
            // know all of their metadata.
            if (obj is ITrack)
            {
                var otherTrack = (ITrack)obj;
                return otherTrack.Id == this.Id;
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            // Hashes the id alone so that it matches Equals; a track whose id is null cannot be
            // hashed.
            return Id.GetHashCode();
        }
    }
}
