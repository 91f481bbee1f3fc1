/*
 * Binds two privacy switches straight to the model's settings. The properties read and write the
 * settings directly. A watcher per setting raises PropertyChanged whenever it changes, whether the
 * change came from this view or elsewhere. TabLoaded starts false and turns true once the view
 * model is initialised; Dispose stops both watchers and disposes the subject.
 */
using System;
using System.Reactive.Subjects;
using Kazoo.Core.ViewModels.Types;
using Kazoo.Core.Models;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// Privacy settings tab: whether anonymous statistics and crash reports are sent. The settings
    /// are raised as property changes when they change from elsewhere.
    /// </summary>
    public class SettingsPrivacyTabViewModel : NavigableViewModel<TabbedNavigationParameters>, ISettingsTabViewModel
    {
        private readonly IModel iModel;
        private readonly IDisposable iSendAnonymousStatisticsWatcher;
        private readonly IDisposable iSendCrashReportsWatcher;
        private readonly BehaviorSubject<bool> iTabLoaded;

        private const string kTabPrivacy = "tab_privacy";

        public SettingsPrivacyTabViewModel(IModel aModel)
        {
            iModel = aModel;
            // The new value passed to the handler is not used; the binding reads it back through
            // the property getter.
            iSendAnonymousStatisticsWatcher = iModel.Settings.Subscribe(() => iModel.Settings.SendAnonymousStatistics, (send => RaisePropertyChanged(() => SendAnonymousStatistics)));
            iSendCrashReportsWatcher = iModel.Settings.Subscribe(() => iModel.Settings.SendCrashReports, (send => RaisePropertyChanged(() => SendCrashReports)));
            // A BehaviorSubject, so a late subscriber still gets the current loaded state.
            iTabLoaded = new BehaviorSubject<bool>(false);
        }

        public bool TabSelected
        {
            get { return Parameters.Selected; }
            set { Parameters.Selected = value; }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            iTabLoaded.OnNext(true);
        }

        public void Dispose()
        {
            iSendAnonymousStatisticsWatcher.Dispose();
            iSendCrashReportsWatcher.Dispose();
            iTabLoaded.Dispose();
        }

        public bool SendAnonymousStatistics
        {
            get { return iModel.Settings.SendAnonymousStatistics; }
            // The setter raises nothing itself; the change comes back as PropertyChanged through
            // the settings watcher set up in the constructor.
            set { iModel.Settings.SendAnonymousStatistics = value; }
        }

        public bool SendCrashReports
        {
            get { return iModel.Settings.SendCrashReports; }
            // Same as above: the notification comes from the crash-report watcher, not from this
            // setter.
            set { iModel.Settings.SendCrashReports = value; }
        }

        public string Title
        {
            // Resolved on every read, with "Privacy" passed as the default text.
            get { return Mvx.Resolve<ILocalisedTextProvider>().Text(kTabPrivacy, "Privacy"); }
        }

        public override bool IsRoot
        {
            // The tab is never a root view.
            get { return false; }
        }

        public IObservable<bool> TabLoaded
        {
            get { return iTabLoaded; }
        }
    }
}
