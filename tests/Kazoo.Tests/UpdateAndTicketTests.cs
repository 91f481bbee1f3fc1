/*
 * Each test starts its own in-process web services host and drives the update checker or the
 * ticket endpoint against that host's "updates" or "tickets" service. The update test checks one
 * served feed from two running versions. The ticket test submits one ticket asynchronously and
 * then compares the callback's result with what the host's Ticketing service recorded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyreTro.Xen;
using meldaTo;
using ohAutoUpdate;
using Peldevio.Ticketing;
using Peldevio.Ticketing.Interfaces;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>The auto-update and ticketing stand-ins against the stand-in web services.</summary>
    public class UpdateAndTicketTests
    {
        [Fact]
        public void CheckForUpdateReportsANewerVersionInTheFeedOnly()
        {
            using (var host = WebServicesHost.Start())
            {
                // The relative path is resolved against the base URI of the host's "updates"
                // service using standard Uri resolution rules.
                var feed = new Uri(host.UriOf("updates"), "applications/kazoo/updates.json").ToString();

                // Running 4.12.3, the check reports the feed's 5.0.0 as available.
                Assert.Equal("5.0.0", Check(feed, new Version(4, 12, 3)).Version);
                // Running 5.1, which is above 5.0.0, the check returns null, so null is how "no
                // update" comes back.
                Assert.Null(Check(feed, new Version(5, 1)));
            }
        }

        [Fact]
        public void SubmittedTicketReachesTheEndpointWithItsAttachments()
        {
            using (var host = WebServicesHost.Start())
            {
                var endpoint = new TicketEndpoint(new FrameworkRuntime(), new Uri(host.UriOf("tickets"), "ticket-requests").ToString());
                var ticket = new Ticket("install-1", "Ann", "Smith", "ann@example.com", "No sound", "Kazoo", new Version(4, 12, 3), EReleaseQuality.ePublic,
                    ETicketType.eProblem, new Dictionary<string, string> { ["app"] = "app log text" }, new NetworkInfo(), new SystemInfo(), new FrameworkRuntime());
                ITicketSubmission result = null;
                // Submit reports through a callback, so the event lets the test block until the
                // result has been stored.
                var done = new ManualResetEventSlim();

                endpoint.Submit(ticket, r => { result = r; done.Set(); });

                // Wait returns false after 10 seconds, so a submission that never calls back fails
                // the test instead of hanging it.
                Assert.True(done.Wait(10000));
                // The submission's Error goes into the failure message to show why a failed post
                // failed.
                Assert.True(result.Succeeded, result.Error?.ToString());
                // Assert.Single requires exactly one recorded ticket and returns it for the checks
                // below.
                var posted = Assert.Single(host.Service<Ticketing>().Tickets);
                Assert.Equal(posted.Id, result.TicketId);
                // The ticket's "No sound" constructor argument arrives in the posted details under
                // the "Comments" key.
                Assert.Equal("No sound", (string)posted.Details["Comments"]);
                Assert.Equal("app log text", posted.Attachments["app"]);
            }
        }

        /// <summary>
        /// Builds a fresh AutoUpdate for a single check and disposes it afterwards, with ePublic as
        /// both release-quality arguments.
        /// </summary>
        private static AutoUpdateInfo Check(string aFeed, Version aRunning)
        {
            using (var autoUpdate = new AutoUpdate(null, new Log(), new SystemInfo(), new FrameworkRuntime(), new HttpUtility(), EReleaseQuality.ePublic,
                aRunning, "Kazoo", aFeed, EReleaseQuality.ePublic))
            {
                return autoUpdate.CheckForUpdate();
            }
        }
    }
}
