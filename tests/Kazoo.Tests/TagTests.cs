/*
 * Checks TagManager's tag lookup and its datum serialisation: a realm finds tags by full name,
 * including the global ones, and datums written by one TagManager read back equal through another.
 * It also checks that a stored datum refers to its tag by number, and that null or empty text
 * reads as no datum.
 */
using System.Linq;
using CyreTro.Os.App;
using Xunit;

namespace Kazoo.Tests
{
    public class TagTests
    {
        /// <summary>
        /// Each test gets its own TagManager, because xUnit builds a new instance per test.
        /// </summary>
        private readonly ITagManager iTags = new TagManager();

        [Fact]
        public void ARealmFindsItsTagsAndTheGlobalOnesByFullName()
        {
            ITagRealm audio = iTags[TagRealm.Audio];

            // Indexing a realm by full name returns the very same tag object that the manager
            // exposes. Global tags are found from the audio realm too.
            Assert.Same(iTags.Audio.AlbumTitle, audio["audio.album.title"]);
            Assert.Same(iTags.Global.Hash, audio["global.hash"]);
            // A name from another realm is not found, and the lookup gives null instead of
            // throwing.
            Assert.Null(audio["playlist.title"]);
        }

        [Fact]
        public void ADatumSerialisedByTheTagManagerReadsBackEqual()
        {
            var datum = new MediaDatum("endpoint://root/Album/1?type=Album", iTags.Container.Title, iTags.System.Folder);
            datum.Add(iTags.Container.Title, "Kind of Blue", false);
            datum.Add(iTags.Audio.Artist, "Miles Davis");
            datum.Add(iTags.Audio.Artist, "John Coltrane");
            // A value holding two URLs checks that multi-valued entries survive the round trip.
            datum.Add(iTags.Container.Artwork, new MediaValue(new[] { "http://127.0.0.1/large.jpg", "http://127.0.0.1/small.jpg" }));

            // Reading back with new TagManager instances shows that the serialised text alone
            // carries the tags. The single datum and both list entries are compared on id, type,
            // tag order and value order, so the two artists must come back in the order they were
            // added.
            IMediaDatum single = new TagManager().DeserializeDatum(iTags.SerializeDatum(datum));
            var list = new TagManager().DeserializeDatums(iTags.SerializeDatums(new IMediaDatum[] { datum, datum }));

            foreach (var copy in list.Prepend(single))
            {
                Assert.Equal(datum.Id, copy.Id);
                Assert.Equal(datum.Type, copy.Type);
                Assert.Equal(datum.Select(p => p.Key), copy.Select(p => p.Key));
                Assert.Equal(datum.Select(p => p.Value.Values), copy.Select(p => p.Value.Values));
            }
            Assert.Equal(2, list.Count);
        }

        [Fact]
        public void AStoredDatumWithAnEpisodeCountReadsBack()
        {
            // Tags are stored by number, and this one must resolve to the audio.episodes tag in
            // the audio realm.
            IMediaDatum datum = iTags.DeserializeDatum("{\"Id\":\"p\",\"Type\":null,\"Metadata\":[{\"Tag\":212,\"Values\":[\"12\"]}]}");

            Assert.Equal("12", datum[iTags[TagRealm.Audio]["audio.episodes"]].Value);
        }

        [Fact]
        public void NullOrEmptyJsonReadsAsNoDatum()
        {
            // navigation parameters with no datum carry an empty DatumJson (the TuneIn tile)
            Assert.Null(iTags.DeserializeDatum(null));
            // An empty string is treated the same as null.
            Assert.Null(iTags.DeserializeDatum(string.Empty));
        }
    }
}
