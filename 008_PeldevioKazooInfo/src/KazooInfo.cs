/*
 * Routes artist lookups to whichever sources the options hold, and supplies the HTTP reader those
 * sources use by default. Each Read makes its own HTTP client and hands the bytes to the caller
 * before disposing that client.
 */
using System;
using System.Threading;
using meldaTo;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    /// <summary>
    /// Seam over the HTTP read so tests can supply canned bytes; BaseQuery treats a null body as a
    /// failed request.
    /// </summary>
    public interface IMockableHttpClient
    {
        void Read(string aUri, CancellationToken aToken, System.Action<byte[]> aCallback);
    }

    class KazooInfoHttpClient : IMockableHttpClient
    {
        private readonly IWatchableThread iThread;
        private readonly ILog iLog;

        public KazooInfoHttpClient(IWatchableThread aThread, ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
        }

        public void Read(string aUri, CancellationToken aToken, System.Action<byte[]> aCallback)
        {
            HttpClient client = new HttpClient(iThread, iLog);
            client.Read(aUri, aToken, (bytes) =>
            {
                aCallback.Invoke(bytes);
                // Disposal is queued on iThread after aCallback returns, so the client is not torn
                // down inside its own read callback.
                iThread.Schedule(() =>
                {
                    client.Dispose();
                });
            });
        }
    }

    public class KazooInfo
    {
        private readonly KazooInfoOptions iOptions;

        public KazooInfo(KazooInfoOptions aOptions)
        {
            iOptions = aOptions;
        }

        public IArtistBiography GetArtistBiography(string aArtistName)
        {
            return iOptions.ArtistBiographySource.GetArtistBiography(aArtistName);
        }

        public IRelatedImages GetRelatedImages(string aArtistName)
        {
            return iOptions.RelatedImagesSource.GetRelatedImages(aArtistName);
        }
    }
}
