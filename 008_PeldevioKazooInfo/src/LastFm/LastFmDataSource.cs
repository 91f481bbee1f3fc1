/*
 * Creates last.fm biography queries that share one key, language, base address and HTTP reader
 * fixed at construction. The public constructors use the static BaseUrl as it stands at that
 * moment and a new KazooInfoHttpClient. The language defaults to "en" when none is given. The
 * internal constructors take the address and reader directly, and all chain into the last one.
 */
using System.Net.Http;
using meldaTo;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info.LastFm
{
    public class LastFmDataSource : IArtistBiographySource
    {
        private const string kDefaultBaseUrl = "http://ws.audioscrobbler.com/2.0/";

        /// <summary>
        /// The last.fm address that sources made without one use; a setting can point it at
        /// another host, such as a stand-in on this machine.
        /// </summary>
        public static string BaseUrl = kDefaultBaseUrl;

        private readonly string iBaseUrl;
        private readonly string iApiKey;
        private readonly ILog iLog;
        private readonly IWatchableThread iThread;
        private readonly IMockableHttpClient iHttpClient;
        private readonly string iLang;

        public LastFmDataSource(IWatchableThread aThread, ILog aLog, string aApiKey)
            : this(aThread, aLog, aApiKey, "en") { }

        public LastFmDataSource(IWatchableThread aThread, ILog aLog, string aApiKey, string aLang)
            : this(aThread, aLog, aApiKey, BaseUrl, new KazooInfoHttpClient(aThread, aLog), aLang) { }

        // internal for tests
        internal LastFmDataSource(IWatchableThread aThread, ILog aLog, string aApiKey, string aBaseUrl, IMockableHttpClient aHttpClient) 
            : this(aThread, aLog, aApiKey, aBaseUrl, aHttpClient, "en") { }

        // internal for tests
        internal LastFmDataSource(IWatchableThread aThread, ILog aLog, string aApiKey, string aBaseUrl, IMockableHttpClient aHttpClient, string aLang)
        {
            iThread = aThread;
            iLog = aLog;
            iApiKey = aApiKey;
            iBaseUrl = aBaseUrl;
            iHttpClient = aHttpClient;
            iLang = aLang;
        }

        /// <summary>
        /// Each call starts a new request at once, since the query sends from its constructor;
        /// disposing the returned handle cancels it.
        /// </summary>
        public IArtistBiography GetArtistBiography(string aArtistName)
        {
            return new LastFmArtistQuery(iLog, iThread, aArtistName, iApiKey, iBaseUrl, iHttpClient, iLang);
        }
    }
}
