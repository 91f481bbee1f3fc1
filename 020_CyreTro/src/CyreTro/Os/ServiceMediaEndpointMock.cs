/*
 * Keeps artists, albums and tracks in one flat list whose ids encode the tree: "artist/<name>",
 * then "/<album>", then "/<position>". Parent recovers a container by cutting an id at its last
 * '/'. Execute builds the list, and the client calls filter it with Kind, Parent and Matches.
 * Reply copies the result into a fixed Snapshot and passes it to the callback through Start.
 * Session ids come from a counter, and the Supervisor made in the constructor is cancelled on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory media server: a catalogue of artists, their albums and the albums' tracks, served
    /// in sessions as a device's media endpoint serves them. Words: track &lt;artist&gt; &lt;album&gt;
    /// &lt;uri&gt; &lt;title…&gt; (adds the track, with its album and artist when they are new).
    /// List by Artist or Album gives those, by Title all tracks; browsing an artist gives its albums
    /// and an album its tracks; Match (Artist, AlbumTitle or Title) and Search (any title) compare
    /// from the start of a value, ignoring case and a closing '*'.
    /// </summary>
    public class ServiceMediaEndpointMock : Service, IMediaEndpointClient
    {
        private readonly ITagManager iTags;
        /// <summary>
        /// Artists and albums carry their kind as their first Type tag; tracks carry none, which is
        /// how Kind tells them apart.
        /// </summary>
        private readonly List<IMediaDatum> iItems = new List<IMediaDatum>();
        /// <summary>
        /// Counter for session ids; the first Create returns "1".
        /// </summary>
        private int iSessions;

        public ServiceMediaEndpointMock(IInjectorDevice aDevice, string aName, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iTags = aDevice.Network.TagManager;
            Name = aName;
            // The supervisor is given this service as its client.
            Supervisor = new MediaEndpointSupervisor(aDevice.Udn, this, aLog);
        }

        public string Name { get; }

        public MediaEndpointSupervisor Supervisor { get; }

        public override IProxy OnCreate(IDevice aDevice)
        {
            return new ProxyMediaEndpoint(this, aDevice);
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            // An empty word list fails at words[0] with IndexOutOfRangeException. Any other first
            // word, or fewer than five words, throws NotSupportedException.
            if (words[0].ToLowerInvariant() != "track" || words.Length < 5)
            {
                throw new NotSupportedException();
            }
            // For "track Abba Arrival <uri> Dancing Queen" on an empty list, the artist gets id
            // artist/Abba and the album gets artist/Abba/Arrival. Later tracks with the same names
            // reuse both items.
            MediaDatum artist = Item("artist/" + words[1], words[1], iTags.Audio.Artist);
            MediaDatum album = Item(artist.Id + "/" + words[2], words[2], iTags.Audio.Album);
            album.Add(iTags.Audio.AlbumTitle, words[2]);
            album.Add(iTags.Audio.Artist, words[1]);
            // The id ends with the list size, 2 in that example. The list only grows, so repeating
            // a command adds a second track rather than finding the first.
            MediaDatum track = Item(album.Id + "/" + iItems.Count, string.Join(" ", words.Skip(4)));
            track.Add(iTags.Audio.Artist, words[1]);
            track.Add(iTags.Audio.AlbumTitle, words[2]);
            // Counted after the track was added, so an album's first track gets "1" and its next
            // gets "2".
            track.Add(iTags.Audio.Track, iItems.Count(i => Parent(i) == album.Id).ToString());
            track.Add(iTags.Audio.Uri, words[3]);
        }

        private MediaDatum Item(string aId, string aTitle, params ITag[] aType)
        {
            // Lookup is by exact id. An existing item is returned unchanged, with its title not
            // updated.
            var item = (MediaDatum)iItems.FirstOrDefault(i => i.Id == aId);
            if (item == null)
            {
                item = new MediaDatum(aId, aType);
                item.Add(iTags.Audio.Title, aTitle);
                // The type's own tag repeats the title, so an artist's Artist tag holds its name.
                // Tracks pass no type and get only Title.
                if (aType.Length > 0)
                {
                    item.Add(aType[0], aTitle);
                }
                iItems.Add(item);
            }
            return item;
        }

        private static string Parent(IMediaDatum aItem)
        {
            // artist/Abba/Arrival/2 gives artist/Abba/Arrival. An artist's parent is "artist",
            // which no item has as its id.
            return aItem.Id.Substring(0, aItem.Id.LastIndexOf('/'));
        }

        /// <summary>
        /// The items of the kind a tag lists: artists, albums (Album, AlbumTitle) or tracks.
        /// </summary>
        private IEnumerable<IMediaDatum> Kind(ITag aTag)
        {
            // AlbumTitle selects albums. Title selects tracks, whose empty Type makes
            // FirstOrDefault null. Any other tag, such as Artist or Album, is used as the type
            // itself. Tags are compared by reference.
            ITag type = aTag == iTags.Audio.AlbumTitle ? iTags.Audio.Album : aTag == iTags.Audio.Title ? null : aTag;
            return iItems.Where(i => i.Type.FirstOrDefault() == type);
        }

        private static bool Matches(IMediaDatum aItem, ITag aTag, string aValue)
        {
            // An item without the tag gives false. TrimEnd strips every closing '*', so "ab*"
            // matches Abba, and "*" alone matches every item that has the tag.
            return aItem[aTag]?.Value.StartsWith(aValue.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) == true;
        }

        private void Reply(Action<IMediaClientSnapshot<IMediaDatum>> aCallback, IEnumerable<IMediaDatum> aItems)
        {
            // Copied now, so a track added by a later Execute does not appear in this reply's
            // snapshot.
            var items = aItems.ToArray();
            Start(() => aCallback(new Snapshot(items)));
        }

        public void Create(CancellationToken aCancellationToken, Action<string> aCallback, string[] aLocale)
        {
            string id = (++iSessions).ToString();
            // The locale is not consulted, and every call gets a new id.
            Start(() => aCallback(id));
        }

        public void Destroy(CancellationToken aCancellationToken, Action<string> aCallback, string aId)
        {
            // Sessions are not tracked, so any id is echoed back.
            Start(() => aCallback(aId));
        }

        public void Tabs(CancellationToken aCancellationToken, Action<string> aCallback, string[] aLocale)
        {
            Start(() => aCallback(string.Empty));
        }

        public void List(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, ITag aTag)
        {
            Reply(aCallback, Kind(aTag));
        }

        public void Browse(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, IMediaDatum aDatum)
        {
            // A null datum browses the root and gives the artists. Otherwise it gives the direct
            // children by id: an artist gives its albums and an album its tracks.
            Reply(aCallback, aDatum == null ? Kind(iTags.Audio.Artist) : iItems.Where(i => Parent(i) == aDatum.Id));
        }

        public void Link(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, ITag aTag, string aValue)
        {
            // Uses exact, case-sensitive equality on the tag value, and is limited to artists and
            // albums because tracks have no Type.
            Reply(aCallback, iItems.Where(i => i.Type.Any() && i[aTag]?.Value == aValue));
        }

        public void Match(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, ITag aTag, string aValue)
        {
            // Kind picks the item set from the tag, and the same tag is then compared. For
            // example, Match on AlbumTitle tests albums by their AlbumTitle tag.
            Reply(aCallback, Kind(aTag).Where(i => Matches(i, aTag, aValue)));
        }

        public void Search(CancellationToken aCancellationToken, Action<IMediaClientSnapshot<IMediaDatum>> aCallback, string aSession, string aValue)
        {
            // Tests every item's Title, so artists and albums come back alongside tracks.
            Reply(aCallback, iItems.Where(i => Matches(i, iTags.Audio.Title, aValue)));
        }

        public override void Dispose()
        {
            base.Dispose();
            Supervisor.Cancel();
        }

        /// <summary>
        /// Pages over a fixed array: an index past the end gives an empty page, and the callback
        /// runs before Read returns.
        /// </summary>
        private class Snapshot : IMediaClientSnapshot<IMediaDatum>
        {
            private readonly IMediaDatum[] iItems;

            public Snapshot(IMediaDatum[] aItems)
            {
                iItems = aItems;
            }

            public uint Total => (uint)iItems.Length;

            public IEnumerable<uint> Alpha => null;

            public void Read(CancellationToken aCancellationToken, uint aIndex, uint aCount, Action<IEnumerable<IMediaDatum>> aCallback)
            {
                aCallback(iItems.Skip((int)aIndex).Take((int)aCount).ToArray());
            }
        }
    }
}
