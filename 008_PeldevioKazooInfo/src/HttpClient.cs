using System;
using System.Threading;
using meldaTo;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    /// <summary>
    /// Reads one address at a time and hands the body to the callback on the watchable thread,
    /// whatever the status, so the services' error replies can be parsed. The callback gets null
    /// when the request fails, and is not called once the token is cancelled.
    /// </summary>
    internal class HttpClient : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly ILog iLog;
        private readonly System.Net.Http.HttpClient iClient = new System.Net.Http.HttpClient();

        public HttpClient(IWatchableThread aThread, ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
        }

        public void Read(string aUri, CancellationToken aToken, Action<byte[]> aCallback)
        {
            iClient.GetAsync(aUri, aToken).ContinueWith(t =>
            {
                byte[] bytes = null;
                try
                {
                    bytes = t.Result.Content.ReadAsByteArrayAsync().Result;
                }
                catch (AggregateException e)
                {
                    iLog.Write("Http read of " + aUri + " failed: " + e.GetBaseException().Message + "\n");
                }
                iThread.Schedule(() =>
                {
                    if (!aToken.IsCancellationRequested)
                    {
                        aCallback(bytes);
                    }
                });
            });
        }

        public void Dispose()
        {
            iClient.Dispose();
        }
    }
}
