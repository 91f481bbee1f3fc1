using System;
using System.Linq;
using Kazoo.Core;
using Kazoo.Core.Controllers;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The settings and app update view models over the core booted in mocking mode:
    /// each is loaded as the host's presenter loads a shown request.
    /// </summary>
    [Collection("Mvx")]
    public class AppSettingsViewModelTests
    {
        [Fact]
        public void AnAvailableAppUpdateShowsItsPrompt()
        {
            using (var core = new BootedCore())
            {
                var home = (KazooViewModel)Load(core, core.Dispatcher.Requests.First());
                core.Run("autoupdate available true Kazoo 9.9.9");
                Assert.True(core.WaitFor(() => home.UpdateAvailable, a => a));

                core.Thread.Execute(() => home.CommandShowUpdate.Execute(null));
                var prompt = (ShowUpdateViewModel)Load(core, Shown(core, typeof(ShowUpdateViewModel)));
                Assert.Equal("9.9.9", prompt.Update.Version);
            }
        }

        [Fact]
        public void TheSettingsTabsChangeASettingThatIsSaved()
        {
            using (var temp = new TempFolder())
            {
                using (var core = new BootedCore(temp))
                {
                    var home = (KazooViewModel)Load(core, core.Dispatcher.Requests.First());
                    core.Thread.Execute(() => home.CommandSettings.Execute(null));
                    var settings = (SettingsTabbedViewModel)Load(core, Shown(core, typeof(SettingsTabbedViewModel)));
                    var tabs = core.WaitFor(() => settings.Tabs.ToArray(), t => t.Length == 3);
                    var app = tabs.OfType<SettingsAppTabViewModel>().Single();
                    Assert.Single(tabs.OfType<SettingsPeldevioLabsTabViewModel>());
                    Assert.False(app.VerboseLogging);
                    core.Thread.Execute(() => app.VerboseLogging = true);
                }
                using (var core = new BootedCore(temp))
                {
                    Assert.True(core.Model.Settings.VerboseLogging);
                }
            }
        }

        /// <summary>Loads the view model of a request as the host's presenter does, and resumes it.</summary>
        internal static IMvxViewModel Load(BootedCore aCore, MvxViewModelRequest aRequest)
        {
            IMvxViewModel vm = null;
            aCore.Thread.Execute(() =>
            {
                vm = new KazooViewModelLoader(new MvxDefaultViewModelLoader(), aCore.Model.NavigationController).LoadViewModel(aRequest, null);
                (vm as ISuspendableViewModel)?.Resume();
            });
            return vm;
        }

        /// <summary>The latest request to show a view model of that type, once there is one.</summary>
        internal static MvxViewModelRequest Shown(BootedCore aCore, Type aType)
        {
            return aCore.WaitFor(() => { lock (aCore.Dispatcher.Requests) { return aCore.Dispatcher.Requests.LastOrDefault(r => r.ViewModelType == aType); } }, r => r != null);
        }
    }
}
