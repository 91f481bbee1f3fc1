using System.Net.Http;
using meldaTo;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info.EchoNest
{
    /// <summary>
    /// Hands out a new EchoNestArtistQuery per artist with a shared key, base URL and HTTP client.
    /// </summary>
    public class EchoNestDataSource : IRelatedImagesSource
    {
        /// <summary>
        /// Ends with a slash because the query appends the method path directly.
        /// </summary>
        private const string kDefaultBaseUrl = "http://developer.echonest.com/api/v4/";

        /// <summary>
        /// The Echo Nest address that sources made without one use; a setting can point it at
        /// another host, such as a stand-in on this machine.
        /// </summary>
        public static string BaseUrl = kDefaultBaseUrl;

        private readonly string iBaseUrl;
        private readonly string iApiKey;
        private readonly ILog iLog;
        private readonly IWatchableThread iThread;
        private readonly IMockableHttpClient iHttpClient;

        public EchoNestDataSource(IWatchableThread aThread, ILog aLog, string aApiKey)
            : this(aThread, aLog, aApiKey, BaseUrl, new KazooInfoHttpClient(aThread, aLog)) { }

        // internal for tests
        internal EchoNestDataSource(IWatchableThread aThread, ILog aLog, string aApiKey, string aBaseUrl, IMockableHttpClient aHttpClient)
        {
            iThread = aThread;
            iLog = aLog;
            iApiKey = aApiKey;
            iBaseUrl = aBaseUrl;
            iHttpClient = aHttpClient;
        }

        public IRelatedImages GetRelatedImages(string aArtistName)
        {
            return new EchoNestArtistQuery(iLog, iThread, aArtistName, iApiKey, iBaseUrl, iHttpClient);
        }
    }
}
