/*
 * Runs a NewsfeedChecker against a local web services host and keeps the campaigns from its first
 * report. FirstReport starts the checker on the test thread, waits up to ten seconds for the
 * report callback, stops the checker, and returns what it reported. The callback copies the
 * campaigns with ToList, and TrySetResult keeps only the first report and ignores any later one. A
 * feed that cannot be downloaded still produces a report, but with no campaigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App.HttpClients;
using CyreTro.Xen;
using cyneLix;
using meldaTo;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    public class NewsfeedTests
    {
        private static List<Campaign> FirstReport(TestWatchableThread aThread, string aFeedUri)
        {
            // Continuations run asynchronously, so the waiting test code does not run inside the
            // checker's callback.
            var report = new TaskCompletionSource<List<Campaign>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var endpoint = new NewsfeedEndpoint(aFeedUri, new HttpClientFactory(new DefaultMessageHandlerFactory(null)));
            // With a ten-minute interval, no second check is due while the test waits.
            using (var checker = new NewsfeedChecker(aThread, endpoint, TimeSpan.FromMinutes(10), 1, new Log(), c => report.TrySetResult(c.ToList())))
            {
                aThread.Execute(() => checker.Start());
                // Start and Stop both run through the thread's Execute; the wait happens on the
                // test's own thread.
                Assert.True(report.Task.Wait(10000));
                aThread.Execute(() => checker.Stop());
            }
            return report.Task.Result;
        }

        [Fact]
        public void TheCheckerReportsTheFeedsCampaignsAndOnlyTheAdvertForThisPlatformMatches()
        {
            using (var host = WebServicesHost.Start())
            using (var thread = new TestWatchableThread())
            {
                Campaign campaign = Assert.Single(FirstReport(thread, host.UriOf("newsfeed") + "feed.json"));

                var targets = new[] { "Anyone", EPlatform.Android.ToString() };
                // Matches is given both targets, and exactly one advert in the single campaign
                // must match them.
                Advert advert = Assert.Single(campaign.Adverts.Where(a => a.Matches(targets)));
                Assert.Equal("https://www.vendor.example/news/spring-android", advert.Uri);
            }
        }

        [Fact]
        public void AFeedThatCannotBeDownloadedReportsNoCampaigns()
        {
            using (var host = WebServicesHost.Start())
            using (var thread = new TestWatchableThread())
            {
                // A missing file yields an empty report rather than no report, so the wait in
                // FirstReport still succeeds.
                Assert.Empty(FirstReport(thread, host.UriOf("newsfeed") + "missing.json"));
            }
        }
    }
}
