using System;
using System.Linq;
using Kazoo.Core;
using Kazoo.Core.ViewModels.Types;
using Peldevio.Ticketing;
using WebServices;
using Xunit;
using static Kazoo.Tests.AppSettingsViewModelTests;

namespace Kazoo.Tests
{
    /// <summary>
    /// Tickets, product registration and the news feed over the core booted in mocking mode,
    /// from the settings page and the home screen: tickets and registration answer from the
    /// `ticketing` and `registration` mocks, the news from the stand-in feed that the feed
    /// override document points at.
    /// </summary>
    [Collection("Mvx")]
    public class SupportViewModelTests
    {
        /// <summary>The home screen, and the settings page's tabs opened from it.</summary>
        internal static (KazooViewModel, ITabViewModel[]) HomeAndSettingsTabs(BootedCore aCore)
        {
            var home = (KazooViewModel)Load(aCore, aCore.Dispatcher.Requests.First());
            aCore.Thread.Execute(() => home.CommandSettings.Execute(null));
            var settings = (SettingsTabbedViewModel)Load(aCore, Shown(aCore, typeof(SettingsTabbedViewModel)));
            return (home, aCore.WaitFor(() => settings.Tabs.ToArray(), t => t.Length == 3));
        }

        private static (KazooViewModel, SettingsAppTabViewModel) HomeAndAppTab(BootedCore aCore)
        {
            var (home, tabs) = HomeAndSettingsTabs(aCore);
            return (home, tabs.OfType<SettingsAppTabViewModel>().Single());
        }

        [Fact]
        public void ATicketIsSubmitted()
        {
            using (var core = new BootedCore())
            {
                core.Run("autoupdate currentapplicationquality eGold");
                var (_, app) = HomeAndAppTab(core);
                core.Thread.Execute(() => app.CommandRequestTicket.Execute(null));
                var request = (RequestTicketViewModel)Load(core, Shown(core, typeof(RequestTicketViewModel)));
                Assert.True(request.CanCreateTicket);

                core.Thread.Execute(() => request.CommandCreateProblemTicket.Execute(null));
                var submit = (SubmitTicketViewModel)Load(core, Shown(core, typeof(SubmitTicketViewModel)));
                core.Thread.Execute(() =>
                {
                    submit.Forename = "Ann";
                    submit.Surname = "Lee";
                    submit.Email = "ann@example.com";
                    submit.Comments = "No sound in the kitchen";
                    submit.CommandSubmitTicket.Execute(null);
                });
                Assert.Equal(SubmitTicketViewModel.ESubmitTicketState.Submitting, submit.State);

                core.Run("ticketing success 42 Kazoo Problem");
                var created = (TicketCreatedViewModel)Load(core, Shown(core, typeof(TicketCreatedViewModel)));
                Assert.Equal(("42", ETicketType.eProblem), (created.TicketId, created.TicketType));
                Assert.Equal(SubmitTicketViewModel.ESubmitTicketState.Submitted, submit.State);
            }
        }

        [Fact]
        public void RegistrationPagesComeFromTheRegistrationService()
        {
            using (var core = new BootedCore())
            {
                core.Run("network create kitchen-1 Kitchen Playlist");
                var (_, app) = HomeAndAppTab(core);
                core.Thread.Execute(() => app.CommandRegister.Execute(null));
                var register = (RegisterViewModel)Load(core, Shown(core, typeof(RegisterViewModel)));

                // The service's next check-in, two seconds on, schedules the app's own next contact.
                string nextCheckin = DateTime.UtcNow.AddSeconds(2).ToString("r");
                core.Run("registration post {\"callback\":\"http://127.0.0.1/register/1\",\"nextCheckin\":\"" + nextCheckin + "\"}");
                Assert.Equal("http://127.0.0.1/register/1", core.WaitFor(() => register.Url, u => u != null));

                core.Run("registration post {\"callback\":\"http://127.0.0.1/register/2\"}");
                var notification = (RegisterNotificationViewModel)Load(core, Shown(core, typeof(RegisterNotificationViewModel)));
                Assert.Equal("http://127.0.0.1/register/2", notification.Url);
            }
        }

        [Fact]
        public void ANewsItemComesFromTheFeedTheOverridesNameAndMatchesThisPlatform()
        {
            using (var host = WebServicesHost.Start())
            using (var core = new BootedCore())
            {
                var (home, app) = HomeAndAppTab(core);
                core.Thread.Execute(() => app.FeedOverride = host.UriOf("feed") + "overrides.json");

                // The news feed shows nothing until 30 s after the start.
                for (int i = 0; i < 6 && !core.WaitFor(() => home.NewsItemAvailable, a => a); i++)
                {
                }
                Assert.True(home.NewsItemAvailable);
                core.Thread.Execute(() => home.CommandShowNewsItem.Execute(null));
                var news = (NewsItemViewModel)Load(core, Shown(core, typeof(NewsItemViewModel)));
                Assert.StartsWith("https://www.vendor.example/news/spring-desktop?dontcache=", news.Url);
            }
        }
    }
}
