/*
 * Serves and polls a small page to check that the HTTP server still answers. HandleRequest answers
 * requests for the single path segment watchdog.html with an HTML body holding an increasing
 * count. After Start, a one-shot timer asks the URI handler for the page's address and downloads
 * it asynchronously. Each completed download rearms the timer, and errors are counted until more
 * than two have occurred; then the fail action runs once and polling ends. One lock guards all
 * state, which the timer, download and caller threads share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    public class HttpWatchdogFactory : IHttpWatchdogFactory
    {
        public IHttpWatchdog Create(Func<IEnumerable<string>,string> aUriHandler, Action aFailAction, int aPeriod, IEnumerable<string> aPath)
        {
            return new HttpWatchdog(aUriHandler, aFailAction, aPeriod, aPath);
        }
    }

    public class HttpWatchdog : IHttpWatchdog, IDisposable
    {
        private readonly Func<IEnumerable<string>, string> iUriHandler;
        private readonly Action iFailAction;
        private readonly int iPeriod;
        /// <summary>
        /// Path segments for the page: the caller's segments followed by watchdog.html.
        /// </summary>
        private readonly IEnumerable<string> iPath;
        private readonly Encoding iEncoding;
        private readonly WebClient iClient;
        private readonly object iLock;
        private readonly System.Threading.Timer iTimer;
        private bool iStarted;
        private uint iCount;

        /// <summary>
        /// Number of failures tolerated; the third counted failure trips the watchdog.
        /// </summary>
        private const uint kMaxFailures = 2;
        private bool iFailed;
        private uint iFailures;

        private const string kWatchdogDocument = "watchdog.html";

        public HttpWatchdog(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction, int aPeriod, IEnumerable<string> aPath)
        {
            iUriHandler = aUriHandler;
            iFailAction = aFailAction;
            iPeriod = aPeriod;
            iPath = aPath.Concat(new string[] { kWatchdogDocument });
            // No byte-order mark is written, so the body's byte count matches the character count
            // used for Content-Length.
            iEncoding = new UTF8Encoding(false);
            iClient = new WebClient();
            iClient.Encoding = iEncoding;
            iClient.DownloadStringCompleted += DownloadComplete;
            iStarted = false;
            iCount = 0;
            iFailed = false;
            iFailures = 0;
            iLock = new object();
            iTimer = new System.Threading.Timer(TimerExpired);
        }

        /// <summary>
        /// Ignored after Stop. A download error adds to iFailures, and a successful download does
        /// not reset the count. Once the watchdog has failed, no timer is rearmed here and Start
        /// refuses to run, so polling stays stopped.
        /// </summary>
        private void DownloadComplete(object aObj, DownloadStringCompletedEventArgs aArgs)
        {
            lock (iLock)
            {
                if (iStarted)
                {
                    if (aArgs.Error != null)
                    {
                        if (!iFailed)
                        {
                            // Pre-increment: failures 1 and 2 pass, and the third makes the count
                            // 3, which exceeds kMaxFailures.
                            if (++iFailures > kMaxFailures)
                            {
                                iFailed = true;
                                iFailAction();
                                return;
                            }
                        }
                    }
                    // One-shot rearm: the next check starts one period after this download
                    // finishes, so checks never overlap.
                    iTimer.Change(iPeriod, -1);
                }
            }
        }

        #region IHttpWatchdog Members

        /// <summary>
        /// Does nothing once the watchdog has failed.
        /// </summary>
        public void Start()
        {
            lock (iLock)
            {
                if (!iFailed)
                {
                    iStarted = true;
                    iTimer.Change(iPeriod, -1);
                }
            }
        }

        public void Stop()
        {
            lock (iLock)
            {
                iStarted = false;
                // Cancels the pending timer; a download already in flight still completes, but its
                // result is ignored because iStarted is false.
                iTimer.Change(-1, -1);
            }
        }

        #region IHttpSessionHandler Members

        /// <summary>
        /// Returns null for any path other than the single segment watchdog.html.
        /// </summary>
        public Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            if (aEnvironment.Path.Count() == 1)
            {
                string file = aEnvironment.Path.First();
                if (file == kWatchdogDocument)
                {
                    return Task.Factory.StartNew(() =>
                    {
                        Stream requestBody = aEnvironment.RequestBody();
                        IDictionary<string, string[]> responseHeaders = aEnvironment.ResponseHeaders();
                        Stream responseBody = aEnvironment.ResponseBody();
                        requestBody.Flush();
                        string response = string.Format("<html><head></head><body>{0}</body></html>", GetNextCount());
                        // The header uses the character count. For count 0 the body
                        // "<html><head></head><body>0</body></html>" is 40 characters, and since
                        // it is all ASCII it is also 40 bytes.
                        responseHeaders["Content-Length"] = new string[] { response.Length.ToString() };
                        responseHeaders["Content-Type"] = new string[] { "text/html" };
                        // Disposing the writer flushes and closes the response body stream, even
                        // when the write fails.
                        using (StreamWriter writer = new StreamWriter(responseBody, iEncoding))
                        {
                            try
                            {
                                writer.Write(response);
                            }
                            catch
                            {
                                // Ignore any errors
                            }
                        }
                    });
                }
            }
            return null;
        }
        #endregion IHttpSessionHandler Members

        #endregion IHttpWatchdog Members

        /// <summary>
        /// Post-increment: the first page served shows 0.
        /// </summary>
        private uint GetNextCount()
        {
            lock (iLock)
            {
                return iCount++;
            }
        }

        /// <summary>
        /// The URI is built anew on each expiry. A null URI resets the failure count and arms no
        /// new timer. If starting the download throws, the timer is rearmed so the next period
        /// tries again.
        /// </summary>
        private void TimerExpired(object aState)
        {
            lock (iLock)
            {
                if (!iFailed)
                {
                    var uriString = iUriHandler(iPath);
                    if (uriString != null)
                    {
                        try
                        {
                            iClient.DownloadStringAsync(new Uri(uriString));
                        }
                        catch
                        {
                            iTimer.Change(iPeriod, -1);
                        }
                    }
                    else
                    {
                        iFailures = 0;
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Timer.Dispose with a wait handle signals once any running callback has finished, so no
        /// TimerExpired is still running when Dispose returns.
        /// </summary>
        public void Dispose()
        {
            Stop();
            using (ManualResetEvent waitHandle = new ManualResetEvent(false))
            {
                iTimer.Dispose(waitHandle);
                waitHandle.WaitOne();
            }
        }

        #endregion // IDisposable Members
    }
}
