using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
            datum.Add(iTags.Playlist.AddTo, "http://127.0.0.1/a");
            datum.Add(iTags.Playlist.AddTo, "http://127.0.0.1/b");
            datum.Add(iTags.Audio.Favourited, "False");
            datum.Add(iTags.Audio.Favourited, "True", isMultipleAllowed: false);

            Assert.Equal(new[] { "http://127.0.0.1/a", "http://127.0.0.1/b" }, datum[iTags.Playlist.AddTo].Values);
            Assert.Equal(new[] { "True" }, datum[iTags.Audio.Favourited].Values);
            Assert.Null(datum[iTags.Audio.Title]);
        }

        [Fact]
        public void AnAlbumDatumGetsAPinUriOfItsModeTypeAndQuery()
        {
            var datum = new MediaDatum("endpoint://root/Album/1?type=Album", iTags.Audio.AlbumTitle);
            EPinType type = datum.Type.First().ToPinType();
            var query = new Dictionary<string, string>
            {
                { "path", PinHelpers.EncodeUrl("http://127.0.0.1/album/get?album_id=1") },
                { "response", EPinResponseType.Tracks.ToResponseTypeString() }
            };

            datum.AddPinTags(type, "qobuz", PinHelpers.BuildPinUri("qobuz", type, query), "Qobuz ~ Kind of Blue");

            Assert.Equal("qobuz://album?version=1&path=http%3A%2F%2F127.0.0.1%2Falbum%2Fget%3Falbum_id%3D1&response=tracks", datum[iTags.Pins.Uri].Value);
            Assert.Equal("album", datum[iTags.Pins.Type].Value);
            Assert.Equal("qobuz", datum[iTags.Pins.Mode].Value);
            Assert.Equal("Qobuz ~ Kind of Blue", datum[iTags.Pins.Title].Value);
            var pinQuery = Lri.ParseQuery(new System.Uri(datum[iTags.Pins.Uri].Value).Query.TrimStart('?'));
            Assert.Equal("http://127.0.0.1/album/get?album_id=1", pinQuery["path"]);
        }

        [Fact]
        public void AlphaMapCountsTitlesBeforeA_PerLetter_AtZAndAfterZ()
        {
            var mapper = new AlphaMapper(CultureInfo.InvariantCulture.CompareInfo, new Log());

            var map = mapper.CreateAlphaMap(new[] { "", "1999", "Abba", "apple", "Bee", "Zed", "\u03a9mega" }).ToArray();

            var expected = new uint[28];
            expected[0] = 2;
            expected[1] = 2;
            expected[2] = 1;
            expected[26] = 1;
            expected[27] = 1;
            Assert.Equal(expected, map);
            Assert.Null(mapper.CreateAlphaMap(new[] { "Bee", "Abba" }));
        }

        [Fact]
        public void AlphaMapAutoRetriesWithoutTheArticleAndCountsTrailingBracketsLast()
        {
            var mapper = new AlphaMapper(CultureInfo.InvariantCulture.CompareInfo, new Log());
            var datums = new[] { "Abba", "The Beatles", "Coldplay", "[Unknown]" }.Select(t =>
            {
                var datum = new MediaDatum(t, iTags.Audio.Artist);
                datum.Add(iTags.Audio.Artist, t);
                return (IMediaDatum)datum;
            }).ToList();

            var map = mapper.CreateAlphaMapAuto(datums, iTags.Audio.Artist).ToArray();

            var expected = new uint[28];
            expected[1] = 1;
            expected[2] = 1;
            expected[3] = 1;
            expected[27] = 1;
            Assert.Equal(expected, map);
        }
    }
}
