/*
 * Polls a newsfeed endpoint and hands each changed list of campaigns to a callback on the given
 * watchable thread. The Poller's work function downloads the feed for the current culture and the
 * supplied version, then inspects the finished task. Failures and null feeds clear the remembered
 * feed and report an empty list. A feed is reported only when the NewsFeedComparitor finds it
 * differs from the last one. Check, Start and Stop forward to the poller, and Dispose releases
 * both the poller and the endpoint, so the checker owns the endpoint.
 */
namespace cyneLix
{
    using Newtonsoft.Json;
    using meldaTo;
    using CyreTro.Os.App;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class NewsfeedChecker : INewsfeedChecker, IPoller, IDisposable
    {
        private readonly ILog log;
        private readonly Poller poller;
        private readonly INewsfeedEndpoint endpoint;
        private readonly NewsFeedComparitor comparer;
        /// <summary>
        /// Last feed passed to the callback; each new download is compared with it so an unchanged
        /// feed is not reported twice.
        /// </summary>
        private NewsFeed lastDownload;

        public NewsfeedChecker(IWatchableThread thread, INewsfeedEndpoint endpoint, TimeSpan pollerTimeout, uint version, ILog log, Action<IEnumerable<Campaign>> callback)
        {
            this.log = log;
            this.endpoint = endpoint;
            this.comparer = new NewsFeedComparitor();
            this.poller = new Poller(pollerTimeout, a => new WatchableTimer(thread, a), token =>
            {
                var locale = CultureInfo.CurrentCulture.Name;

                return endpoint.DownloadJson(locale, version, token).ContinueWith(t =>
                {
                    IEnumerable<Campaign> campaigns = new Campaign[0];

                    if (t.IsFaulted)
                    {
                        // Clearing it makes the next successful download count as new: if a feed
                        // with ids {1,2} was reported, a failure reports an empty list, and the
                        // same {1,2} feed is then reported again.
                        lastDownload = null;
                        // The task's exception is an AggregateException; GetBaseException unwraps
                        // it so ReportFeedError can classify the real cause.
                        ReportFeedError(t.Exception.GetBaseException());
                    }
                    else if (t.Result == null)
                    {
                        lastDownload = null;
                    }
                    else
                    {
                        var result = t.Result;

                        // A feed with null Campaigns, or one equal to the last, returns here
                        // without calling back and leaves lastDownload unchanged.
                        if (result.Campaigns != null && !comparer.Equals(lastDownload, result))
                        {
                            lastDownload = result;
                            campaigns = result.Campaigns;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The callback runs on the watchable thread and is skipped if polling was
                    // cancelled between download and delivery.
                    thread.Schedule(() =>
                    {
                        if (!token.IsCancellationRequested)
                        {
                            callback(campaigns);
                        }
                    });
                }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            });
        }

        public void Check()
        {
            poller.Check();
        }

        public void Start()
        {
            poller.Start();
        }

        public void Stop()
        {
            poller.Stop();
        }

        private void ReportFeedError(Exception ex)
        {
            if (ex is HttpRequestException)
            {
                log.Write("Failed to download Newsfeed ~ ({0})", ex.Message);
            }
            else if (ex is JsonException)
            {
                log.Write("Failed to parse Newsfeed ~ {0}", ex.Message);
            }
            else
            {
                log.Write("Error getting news feed.", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                poller.Dispose();
                endpoint.Dispose();
            }
        }
    }

    public interface INewsfeedEndpoint : IDisposable
    {
        Task<NewsFeed> DownloadJson(string locale, uint version, CancellationToken cancellationToken);
    }
}
