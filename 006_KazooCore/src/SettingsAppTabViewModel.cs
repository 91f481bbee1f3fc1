/*
 * Backs the app settings tab. It shows and edits values held in the model's settings, the subnet
 * list and choice, and whether any selected media endpoint lacks list support. The constructor
 * sets up watchers on subnets, four settings and the selected endpoints, and each watcher raises
 * PropertyChanged for its property. Most setters only write to the model and rely on those
 * watchers to update bindings; some also record the action through Track. TabLoaded starts false
 * and becomes true in OnInitialised. Dispose releases every watcher and the subject once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Windows.Input;
using Kazoo.Core.ViewModels.Types;
using Kazoo.Core.Models;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using ohAutoUpdate;

namespace Kazoo.Core
{
    public class SettingsAppTabViewModel : NavigableViewModel<TabbedNavigationParameters>, ISettingsTabViewModel
    {
        private readonly IModel iModel;
        private readonly IDisposable iSelectedEndpointsWatcher;
        private readonly IDisposable iSubnetsWatcher;
        private readonly IDisposable iVerboseWatcher;
        private readonly IDisposable iAutoLockWatcher;
        private readonly IDisposable iBrowseViewWatcher;
        private readonly IDisposable iBetaWatcher;

        private IEnumerable<ISubnet> iSubnets;
        private ISubnet iSubnet;
        /// <summary>
        /// True when at least one selected endpoint has SupportsList false. Recomputed by the
        /// selected-endpoints watcher.
        /// </summary>
        private bool iHasBrowseViews;
        /// <summary>
        /// A BehaviorSubject replays its latest value, so subscribers that arrive after
        /// OnInitialised still receive true.
        /// </summary>
        private readonly BehaviorSubject<bool> iTabLoaded;

        private const string kTabAppSetting = "tab_app_settings";

        public SettingsAppTabViewModel(IModel aModel)
        {
            iModel = aModel;
            iSubnet = null;

            // UpdateSubnets receives every subnet list and picks the selected entry.
            iSubnetsWatcher = iModel.Subnets.CreateWatcher(UpdateSubnets);

            // Each subscription watches one setting and raises PropertyChanged for the matching
            // property, so changes from anywhere reach bindings. The setters below do not raise it
            // themselves.
            iVerboseWatcher = iModel.Settings.Subscribe(() => iModel.Settings.VerboseLogging, (verbose => RaisePropertyChanged(() => VerboseLogging)));
            iAutoLockWatcher = iModel.Settings.Subscribe(() => iModel.Settings.AutoLock, (autolock => RaisePropertyChanged(() => AutoLock)));
            iBetaWatcher = iModel.Settings.Subscribe(() => iModel.Settings.BetaUpdates, (beta => RaisePropertyChanged(() => Beta)));
            iBrowseViewWatcher = iModel.Settings.Subscribe(() => iModel.Settings.BrowseView, (browseView => RaisePropertyChanged(() => BrowseView)));

            // The selected argument is not read. Each call recomputes from
            // iModel.Media.SelectedEndpoints, resetting the flag and stopping at the first
            // endpoint without SupportsList.
            iSelectedEndpointsWatcher = iModel.Media.SelectedMusicEndpoints.CreateWatcher(selected =>
                {
                    // determine if any of our selected endpoints don't do browsing
                    iHasBrowseViews = false;
                    foreach (MediaServerSetting configItem in iModel.Media.SelectedEndpoints)
                    {
                        if (!configItem.SupportsList)
                        {
                            iHasBrowseViews = true;
                            break;
                        }
                    }
                    RaisePropertyChanged(() => HasBrowseViews);
                }
            );

            // Asks the model to refresh as soon as the tab is built.
            iModel.Refresh();

            // Starts false. OnInitialised pushes true.
            iTabLoaded = new BehaviorSubject<bool>(false);
        }

        public bool TabSelected
        {
            // The selected state lives in the navigation Parameters, so this property reads and
            // writes through them.
            get { return Parameters.Selected; }
            set { Parameters.Selected = value; }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            iTabLoaded.OnNext(true);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // Only explicit disposal cleans up, and the flag makes repeat calls do nothing.
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iBetaWatcher.Dispose();
                    iAutoLockWatcher.Dispose();
                    iBrowseViewWatcher.Dispose();
                    iVerboseWatcher.Dispose();
                    iSelectedEndpointsWatcher.Dispose();
                    iSubnetsWatcher.Dispose();
                    iTabLoaded.Dispose();
                }
            }
        }

        #endregion IDisposable

        // verbose
        public bool VerboseLogging
        {
            get { return iModel.Settings.VerboseLogging; }
            set { iModel.Settings.VerboseLogging = value; }
        }

        public string FeedOverride
        {
            get { return iModel.Settings.FeedOverride; }
            set { iModel.Settings.FeedOverride = value;}
        }
            
        // auto lock
        public EAutoLock AutoLock
        {
            get { return iModel.Settings.AutoLock; }
            set {
                // An unchanged value is not written, so the AutoLock watcher is not triggered for
                // nothing.
                if (iModel.Settings.AutoLock != value)
                {
                    iModel.Settings.AutoLock = value;
                }
            }
        }

        public IEnumerable<EAutoLock> AutoLockTypes
        {
            get {
                // Every defined EAutoLock value, in the order Enum.GetValues returns them. A new
                // enum member appears here with no code change.
                return Enum.GetValues(typeof(EAutoLock)).Cast<EAutoLock>();
            }
        }

        // Browse View
        public EBrowseView BrowseView
        {
            get { return iModel.Settings.BrowseView; }
            set {
                if (iModel.Settings.BrowseView != value)
                {
                    iModel.Settings.BrowseView = value;
                    // Tracking happens only on a real change and records the new value's name, for
                    // example "BrowseView.Type" set to the enum member's ToString.
                    iModel.Track("Settings", new Dictionary<string, string>{{"Action", "BrowseView"}, {"BrowseView.Type", value.ToString()}});
                }
            }
        }

        public IEnumerable<EBrowseView> BrowseViewTypes
        {
            get {
                return Enum.GetValues(typeof(EBrowseView)).Cast<EBrowseView>();
            }
        }

        // Beta
        public bool Beta
        {
            get { return iModel.Settings.BetaUpdates; }
            // No equality check. Every assignment, even of the same value, stores the flag, starts
            // an update check with a callback that ignores its result, and records the action.
            set { 
                iModel.Settings.BetaUpdates = value;
                iModel.AutoUpdate.CheckForUpdates(info => { });
                iModel.Track("Settings", new Dictionary<string, string>{{"Action", "Beta"}});
            }
        }

        // App Title
        public string AppTitle
        {
            // A fixed string, not localised, unlike Title.
            get { return "Kazoo"; }
        }

        public string Title
        {
            // Resolves the text provider on every read, looking up kTabAppSetting and also passing
            // "App Settings".
            get { return Mvx.Resolve<ILocalisedTextProvider>().Text(kTabAppSetting, "App Settings"); }
        }

        //subnets
        public IEnumerable<ISubnet> Subnets
        {
            get {
                return iSubnets;
            }
        }

        public ISubnet Subnet
        {
            get { return iSubnet; }
            set 
            {  
                // Null is not stored. Raising PropertyChanged makes bindings read back the current
                // iSubnet, which undoes a cleared selection in the view.
                if (value == null)
                {
                    RaisePropertyChanged(() => Subnet);
                    return;
                }
    
                // Picking the same instance again does nothing: no select and no tracking.
                if (iSubnet == value)
                {
                    return;
                }

                iSubnet = value;
                RaisePropertyChanged(() => Subnet);
                if (iSubnet != null)
                {
                    iSubnet.Select();
                }
                iModel.Track("Settings", new Dictionary<string, string>{{"Action", "Subnet"}});
            }
        }

        private void UpdateSubnets(IEnumerable<ISubnet> aSubnets)
        {
            // Stores the list as given and takes the first subnet whose Selected is true. If none
            // is selected, iSubnet keeps its previous value.
            iSubnets = aSubnets;
            foreach (ISubnet subnetItem in aSubnets)
            {
                if (subnetItem.Selected)
                {
                    iSubnet = subnetItem;
                    break;
                }
            }

            // Both are raised because a new list can change the selection as well.
            RaisePropertyChanged(() => Subnets);
            RaisePropertyChanged(() => Subnet);
        }

        // has browse views
        public bool HasBrowseViews
        {
            get { return iHasBrowseViews; }
        }

        // commands
        public ICommand CommandRefresh
        {
            get {
                // Each read of the property builds a new command. It refreshes the model and
                // records the action.
                return new MvxCommand(
                    () => {
                        iModel.Refresh();
                        iModel.Track("Settings", new Dictionary<string, string>{{"Action", "Refresh"}});
                    }
                );
            }
        }

        public ICommand CommandRegister
        {
            get {
                return new MvxCommand (Register);
            }
        }

        public ICommand CommandBrowseView
        {
            get {
                // Sets BrowseView through its setter, so the equality check and tracking still
                // apply.
                return new MvxCommand<EBrowseView>(
                    browseView => {
                        BrowseView = browseView;
                    }
                );
            }
        }

        public ICommand CommandRequestTicket
        {
            get {
                return new MvxCommand (RequestTicket);
            }
        }
        
        public ICommand CommandUpdateSubnet 
        {
            get {
                // Unlike the Subnet setter, this selects directly on the given subnet, with no
                // equality check, and does not change iSubnet here.
                return new MvxCommand<ISubnet>(
                    subnet => {
                        subnet.Select ();
                        iModel.Track("Settings", new Dictionary<string, string>{{"Action", "Subnet"}});
                    }
                );
            }
        }

        private void Register()
        {
            ShowViewModel<RegisterViewModel>();
            iModel.Track("Settings", new Dictionary<string, string>{{"Action", "Register"}});
        }

        private void RequestTicket()
        {
            ShowViewModel<RequestTicketViewModel>();   
            // Opens RequestTicketViewModel and records a Settings action.
            iModel.Track("Settings", new Dictionary<string, string>{{"Action", "ReportToPeldevio"}});
        }

        public override bool IsRoot
        {
            get { return false; }
        }

        #region ISettingsTabViewModel

        /// <summary>
        /// Exposed as IObservable so consumers can subscribe but cannot push values.
        /// </summary>
        public IObservable<bool> TabLoaded
        {
            get { return iTabLoaded; }
        }

        #endregion ISettingsTabViewModel
    }
}
