/*
 * Checks media data and helpers built on it. It covers how values add to a tag, the pin tags and
 * URI of an album, the alpha map that counts titles per starting letter, and cancelling a track
 * collection while a read is pending. HeldEndpoint acts as endpoint, session and snapshot at once,
 * so the test decides when the read answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.Os.App.Support.Extensions;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    public class MediaModelTests
    {
        private readonly ITagManager iTags = new TagManager();

        [Fact]
        public void AddingToATagAppendsUnlessTheAddIsForOneValue()
        {
            var datum = new MediaDatum("id");
            // Two adds without isMultipleAllowed keep both values, in order.
            datum.Add(iTags.Playlist.AddTo, "http://127.0.0.1/a");
            datum.Add(iTags.Playlist.AddTo, "http://127.0.0.1/b");
            datum.Add(iTags.Audio.Favourited, "False");
            // With isMultipleAllowed false, the earlier "False" is replaced, leaving one value.
            datum.Add(iTags.Audio.Favourited, "True", isMultipleAllowed: false);

            Assert.Equal(new[] { "http://127.0.0.1/a", "http://127.0.0.1/b" }, datum[iTags.Playlist.AddTo].Values);
            Assert.Equal(new[] { "True" }, datum[iTags.Audio.Favourited].Values);
            // A tag never added reads as null rather than as an empty entry.
            Assert.Null(datum[iTags.Audio.Title]);
        }

        [Fact]
        public void AnAlbumDatumGetsAPinUriOfItsModeTypeAndQuery()
        {
            var datum = new MediaDatum("endpoint://root/Album/1?type=Album", iTags.Audio.AlbumTitle);
            // The datum's first type, the album title tag, becomes the album pin type.
            EPinType type = datum.Type.First().ToPinType();
            var query = new Dictionary<string, string>
            {
                { "path", PinHelpers.EncodeUrl("http://127.0.0.1/album/get?album_id=1") },
                { "response", EPinResponseType.Tracks.ToResponseTypeString() }
            };

            // The URI is built from the mode, the type and the query. The path value is encoded
            // here, and version=1 comes first in the result.
            datum.AddPinTags(type, "qobuz", PinHelpers.BuildPinUri("qobuz", type, query), "Qobuz ~ Kind of Blue");

            Assert.Equal("qobuz://album?version=1&path=http%3A%2F%2F127.0.0.1%2Falbum%2Fget%3Falbum_id%3D1&response=tracks", datum[iTags.Pins.Uri].Value);
            Assert.Equal("album", datum[iTags.Pins.Type].Value);
            Assert.Equal("qobuz", datum[iTags.Pins.Mode].Value);
            Assert.Equal("Qobuz ~ Kind of Blue", datum[iTags.Pins.Title].Value);
            // Parsing the URI's query decodes path back to the original address.
            var pinQuery = Lri.ParseQuery(new System.Uri(datum[iTags.Pins.Uri].Value).Query.TrimStart('?'));
            Assert.Equal("http://127.0.0.1/album/get?album_id=1", pinQuery["path"]);
        }

        [Fact]
        public void AlphaMapCountsTitlesBeforeA_PerLetter_AtZAndAfterZ()
        {
            var mapper = new AlphaMapper(CultureInfo.InvariantCulture.CompareInfo, new Log());

            // The titles are already sorted, which the map needs. "" and "1999" fall before A
            // (index 0), and Abba and apple share A (1) despite their case. Bee is 2, Zed is Z
            // (26), and the last, escaped title comes after Z (27).
            var map = mapper.CreateAlphaMap(new[] { "", "1999", "Abba", "apple", "Bee", "Zed", "\u03a9mega" }).ToArray();

            // There are 28 counts: one before A, one per letter from A to Z, and one after Z.
            var expected = new uint[28];
            expected[0] = 2;
            expected[1] = 2;
            expected[2] = 1;
            expected[26] = 1;
            expected[27] = 1;
            Assert.Equal(expected, map);
            // Titles out of order give null instead of a map.
            Assert.Null(mapper.CreateAlphaMap(new[] { "Bee", "Abba" }));
        }

        [Fact]
        public void AlphaMapAutoRetriesWithoutTheArticleAndCountsTrailingBracketsLast()
        {
            var mapper = new AlphaMapper(CultureInfo.InvariantCulture.CompareInfo, new Log());
            var datums = new[] { "Abba", "The Beatles", "Coldplay", "[Unknown]" }.Select(t =>
            {
                // Each artist's name goes under the artist tag, which the auto map reads.
                var datum = new MediaDatum(t, iTags.Audio.Artist);
                datum.Add(iTags.Audio.Artist, t);
                return (IMediaDatum)datum;
            }).ToList();

            // With the article, The Beatles sorts after Coldplay, so the order fails and the map
            // is made again without it. That places it under B (2), while Abba is A (1), Coldplay
            // C (3) and the bracketed name takes the last slot (27).
            var map = mapper.CreateAlphaMapAuto(datums, iTags.Audio.Artist).ToArray();

            var expected = new uint[28];
            expected[1] = 1;
            expected[2] = 1;
            expected[3] = 1;
            expected[27] = 1;
            Assert.Equal(expected, map);
        }

        [Fact]
        public void CollectingEndsCancelledWhenTheCallerCancelsWhileAnAlbumIsRead()
        {
            var track = new MediaDatum("track");
            track.Add(iTags.Audio.Uri, "http://127.0.0.1/1");
            var endpoint = new HeldEndpoint(track);
            var cancel = new CancellationTokenSource();
            using (var thread = new TestWatchableThread())
            using (var collector = new TrackCollector(thread, new StandardTrackCollectorPolicy(iTags, 10)))
            {
                // The collector browses the album and then reads its tracks. HeldEndpoint holds
                // that read, so Reading shows the collection is waiting on it.
                Task<IEnumerable<IMediaDatum>> task = collector.Collect(endpoint, new MediaDatum("album", iTags.Audio.AlbumTitle), cancel.Token, new string[0]);
                Assert.True(endpoint.Reading.Wait(5000));

                // Cancelling before Answer means the track arrives only after the token is
                // cancelled. The task must still end cancelled rather than with the track.
                cancel.Cancel();
                endpoint.Answer();

                Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(5000));
                Assert.True(task.IsCanceled);
            }
        }

        /// <summary>
        /// An endpoint whose every browse holds one track, which a read gives only on Answer.
        /// </summary>
        private class HeldEndpoint : IProxyMediaEndpoint, IMediaEndpointSession, IWatchableSnapshot<IMediaDatum>
        {
            private readonly IMediaDatum iTrack;
            /// <summary>
            /// Holds the latest read's callback until Answer calls it, so Answer must follow a
            /// Read.
            /// </summary>
            private Action iAnswer;
            public readonly ManualResetEventSlim Reading = new ManualResetEventSlim();

            public HeldEndpoint(IMediaDatum aTrack)
            {
                iTrack = aTrack;
            }

            public void Answer() => iAnswer();

            public string Id => "held";
            public string Name => "Held";
            public IEnumerable<string> Attributes => new string[0];
            public string ManufacturerName => null;
            public IWatchableSnapshot<IMediaDatum> Snapshot => this;
            public Action<Exception> Error { set { } }
            public uint Total => 1;
            public IEnumerable<uint> Alpha => null;

            /// <summary>
            /// Every session is this object, and Browse completes at once, so any browse ends with
            /// this one-item snapshot.
            /// </summary>
            public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale) => aCallback(this);
            public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale) { }
            public void Browse(IMediaDatum aDatum, Action aCallback) => aCallback();
            public void List(ITag aTag, Action aCallback) { }
            public void Link(ITag aTag, string aValue, Action aCallback) { }
            public void Match(ITag aTag, string aValue, Action aCallback) { }
            public void Search(string aValue, Action aCallback) { }
            public void Dispose() { }

            /// <summary>
            /// Stores the callback instead of answering, and signals Reading, so the test controls
            /// when the fragment arrives.
            /// </summary>
            public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
            {
                iAnswer = () => aCallback(new WatchableFragment<IMediaDatum>(aIndex, new[] { iTrack }));
                Reading.Set();
            }
        }
    }
}
