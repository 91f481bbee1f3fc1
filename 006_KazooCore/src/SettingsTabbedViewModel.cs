/*
 * Builds the settings page's tab list once the view model is initialised: base initialisation runs
 * first, then LoadTabs. OnCreateTabs supplies four fixed tabs, plus one more when the PeldevioLabs
 * toggle is on.
 */
using System.Collections.Generic;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Platform;

namespace Kazoo.Core
{
    /// <summary>
    /// The settings page: the app settings, media servers, privacy, player updates and (when the
    /// feature is on) cloud account tabs, each an entry under this page's id.
    /// </summary>
    public class SettingsTabbedViewModel : TabbedViewModelBase<NavigationParameters>, IModalViewModel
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
            var tabs = new List<ITabViewModel>
            {
                new SettingsAppTabViewModel(Model) { Parameters = TabParameters("App") },
                new SettingsMediaEndpointsTabViewModel(Model) { Parameters = TabParameters("MediaEndpoints") },
                new SettingsPrivacyTabViewModel(Model) { Parameters = TabParameters("Privacy") },
                new DeviceUpdateViewModel(Model) { Parameters = TabParameters("DeviceUpdates") },
            };
            // The toggle is resolved from the Mvx container each time tabs are created, so the
            // PeldevioLabs tab appears only if the toggle is set by then, and it always comes
            // last.
            if (Mvx.Resolve<FeatureToggles>().PeldevioLabs)
            {
                tabs.Add(new SettingsPeldevioLabsTabViewModel(Model) { Parameters = TabParameters("PeldevioLabs") });
            }
            return tabs;
        }

        TabbedNavigationParameters TabParameters(string aTab)
        {
            // Child ids nest under this page's id, so Parameters must already be set: with
            // Parameters.Id "S", the App tab gets Id "S.App" and ParentId "S".
            return new TabbedNavigationParameters { Id = $"{Parameters.Id}.{aTab}", ParentId = Parameters.Id };
        }

        public override bool IsRoot => false;
    }
}
