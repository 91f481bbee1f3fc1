/*
 * Runs Registration against the registration service that WebServicesHost serves on a local
 * address, over a TopologyNetwork house of three mock players. The constructor builds the network
 * and house, adds the players and waits until the house lists three registrations, so every test
 * starts from a full house. Each test builds its Registration through Start and reads its
 * watchable values through iNetwork.Read. Refresh and RemindMeLater report through bools whether
 * the service answered. Dispose tears down the host, house, layers, network and thread in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
using garviZo;
using meldaTo;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// Product registration of a house of mock players against the stand-in registration service:
    /// the timed contact, remind-me-later, and a service that does not answer.
    /// </summary>
    public class RegistrationTests : IDisposable
    {
        /// <summary>
        /// The install id under which the service files the posted products; the tests look them up
        /// with Products(kInstallId).
        /// </summary>
        private const string kInstallId = "install-1";
        /// <summary>
        /// Tolerance either side when NextContact is compared with now plus an expected offset,
        /// covering the time between the contact and the check.
        /// </summary>
        private static readonly TimeSpan kSlack = TimeSpan.FromMinutes(1);

        private readonly TestWatchableThread iThread = new TestWatchableThread();
        private readonly ILog iLog = new Log();
        private readonly TopologyNetwork iNetwork;
        private readonly List<IDisposable> iLayers = new List<IDisposable>();
        private readonly StandardHouse iHouse;
        private readonly WebServicesHost iHost = WebServicesHost.Start();

        public RegistrationTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iHouse = iNetwork.CreateHouse(iLayers, iLog);
            AddPlayer("udn-1", "Kitchen", "Peldevio");
            AddPlayer("udn-2", "Lounge", "Peldevio");
            AddPlayer("udn-3", "Study", "Other");
            // Without this wait a Registration could start before every player is known and post
            // fewer products than the tests expect.
            iNetwork.WaitFor(() => iHouse.Registrations.Value.Count() == 3);
        }

        public void Dispose()
        {
            iHost.Dispose();
            iHouse.Dispose();
            iLayers.ForEach(l => l.Dispose());
            iNetwork.Dispose();
            iThread.Dispose();
        }

        private void AddPlayer(string aUdn, string aRoom, string aManufacturer)
        {
            // Each player gets a mock product service with a one-source Playlist list, model
            // "Model" and serial "SN-" plus its udn, e.g. "SN-udn-1"; those serials are what the
            // service later records.
            iNetwork.AddDevice(aUdn, device => device.Add<IProxyProduct>(new ServiceProductMock(device, aRoom, "Main",
                "<SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source></SourceList>",
                string.Empty, aManufacturer, "Model", "SN-" + aUdn, string.Empty, iLog)));
        }

        private Registration Start(Uri aService)
        {
            // Both endpoint addresses are paths appended to the service's base URI; the second one
            // is the prefix that Action's Url is later expected to start with.
            var endpoint = new RegistrationEndpointPeldevio("Kazoo", "1.0.0", "Android",
                aService + "api/product-registrations/", aService + "api/product-registrations/register", iLog);
            // The third argument is now less one day, which the first test's name calls an overdue
            // contact.
            return iNetwork.Read(() => new Registration(iHouse, endpoint, DateTime.Now.AddDays(-1), false, kInstallId, iLog, 0));
        }

        private bool Refresh(Registration aRegistration)
        {
            // RunContinuationsAsynchronously stops the callback's TrySetResult from running
            // waiting continuations inline on whatever thread Registration calls back on.
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            aRegistration.Refresh(false, r => result.TrySetResult(r));
            // A callback that never comes fails the test after ten seconds instead of hanging it.
            Assert.True(result.Task.Wait(10000));
            return result.Task.Result;
        }

        private void AssertNextContact(Registration aRegistration, TimeSpan aFromNow)
        {
            DateTime next = iNetwork.Read(() => aRegistration.NextContact.Value);
            // For an offset of one day the accepted range runs from now plus a day less a minute
            // to now plus a day plus a minute.
            Assert.InRange(next, DateTime.Now + aFromNow - kSlack, DateTime.Now + aFromNow + kSlack);
        }

        [Fact]
        public void AnOverdueContactPostsTheHousesProductsAndSchedulesTheNextContactTheServiceGives()
        {
            using (Registration registration = Start(iHost.UriOf("registration")))
            {
                // Action's Url turns non-null once the contact is done, so waiting for it puts the
                // product check after the post.
                iNetwork.WaitFor(() => registration.Action.Value.Url != null);
                // Only the serials of udn-1 and udn-2 are expected; the player whose manufacturer
                // is "Other" is left out. Sorting removes any dependence on the order of posting.
                Assert.Equal(new[] { "SN-udn-1", "SN-udn-2" }, iHost.Service<ProductRegistration>().Products(kInstallId).OrderBy(s => s));
                Assert.StartsWith(iHost.UriOf("registration") + "api/product-registrations/register?installId=", iNetwork.Read(() => registration.Action.Value.Url));
                AssertNextContact(registration, TimeSpan.FromDays(1));
            }
        }

        [Fact]
        public void RemindMeLaterPostponesTheNextContactAndTheLink()
        {
            using (Registration registration = Start(iHost.UriOf("registration")))
            {
                iNetwork.WaitFor(() => registration.Action.Value.Url != null);

                // RemindMeLater reports true when the service answers; the Refresh after it shows
                // the postponement: the link is cleared and the next contact moves 14 days ahead.
                Assert.True(registration.RemindMeLater());
                Assert.True(Refresh(registration));
                Assert.Null(iNetwork.Read(() => registration.Action.Value.Url));
                AssertNextContact(registration, TimeSpan.FromDays(14));
            }
        }

        [Fact]
        public void AServiceThatDoesNotAnswerFailsTheContactAndRemindMeLaterAndKeepsTheSchedule()
        {
            Uri stopped;
            // The host is started and disposed at once, so its URI names a port on which nothing
            // answers.
            using (WebServicesHost host = WebServicesHost.Start())
            {
                stopped = host.UriOf("registration");
            }
            using (Registration registration = Start(stopped))
            {
                // Read before the failing calls, so the final assert shows that neither of them
                // moved the schedule.
                DateTime next = iNetwork.Read(() => registration.NextContact.Value);
                Assert.False(Refresh(registration));
                Assert.False(registration.RemindMeLater());
                Assert.Equal(next, iNetwork.Read(() => registration.NextContact.Value));
            }
        }

        [Fact]
        public void AFailedContactIsTriedAgainAndPostsTheProductsOnceTheServiceAnswers()
        {
            Uri stopped;
            using (WebServicesHost host = WebServicesHost.Start())
            {
                stopped = host.UriOf("registration");
            }
            using (Registration registration = Start(stopped))
            {
                Assert.False(Refresh(registration));
                // Restarting on the same port makes the endpoint's existing addresses reach it;
                // the product post then happens with no further Refresh call from the test.
                using (WebServicesHost host = WebServicesHost.Start(stopped.Port))
                {
                    iNetwork.WaitFor(() => registration.Action.Value.Url != null);
                    Assert.Equal(new[] { "SN-udn-1", "SN-udn-2" }, host.Service<ProductRegistration>().Products(kInstallId).OrderBy(s => s));
                }
            }
        }
    }
}
