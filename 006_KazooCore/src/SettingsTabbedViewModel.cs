using System.Collections.Generic;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    /// <summary>
    /// The settings page: the app settings tab and the player updates tab, each an entry under
    /// this page's id.
    /// </summary>
    public class SettingsTabbedViewModel : TabbedViewModelBase<NavigationParameters>
    {
        public SettingsTabbedViewModel(IModel aModel)
            : base(aModel)
        {
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            LoadTabs();
        }

        protected override IEnumerable<ITabViewModel> OnCreateTabs()
        {
            return new ITabViewModel[]
            {
                new SettingsAppTabViewModel(Model) { Parameters = TabParameters("App") },
                new DeviceUpdateViewModel(Model) { Parameters = TabParameters("DeviceUpdates") },
            };
        }

        TabbedNavigationParameters TabParameters(string aTab)
        {
            return new TabbedNavigationParameters { Id = $"{Parameters.Id}.{aTab}", ParentId = Parameters.Id };
        }

        public override bool IsRoot => false;
    }
}
