/*
 * Backs the services settings tab. It shows cloud login state, the associated devices and the labs
 * home page link. The constructor watches the model's JalleNex devices and status. The device
 * watcher rebuilds a sorted list of CloudAssociationItem objects and ends the loading state. The
 * status watcher updates login state, Url and username, and publishes a logout message when a
 * logged-in session ends. Login goes through Finish and logout through CommandAccountLogout, both
 * delegating to the model. Dispose releases both watchers, the items and the subject.
 */
using System.Web;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Platform;
using System.Collections.Generic;
using Kazoo.Core.Models;
using System;
using CyreTro.Os.App;
using System.Reactive.Subjects;
using Kazoo.Core.ViewModels.Types;
using Kazoo.Core.Messages;
using CyreTro.Os.JalleNex.CloudAssociation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.JalleNex.DeviceAssociation;

namespace Kazoo.Core
{
    public class SettingsPeldevioLabsTabViewModel 
        : NavigableViewModel<TabbedNavigationParameters>, ISettingsTabViewModel, ICloudAuthViewModel
    {
        private readonly IModel model;
        /// <summary>
        /// Starts false. OnInitialised pushes true, and later subscribers get that latest value.
        /// </summary>
        private readonly BehaviorSubject<bool> iTabLoaded;

        private const string kTabPeldevioLabs = "tab_peldevio_labs";

        public SettingsPeldevioLabsTabViewModel(IModel model)
        {
            this.model = model;

            iTabLoaded = new BehaviorSubject<bool>(false);
            // IsLoading stays true until the first device list arrives.
            iIsLoading = true;
            iCloudAssociations = new List<IAssociatedLocalDevice>();
            // Each device list rebuilds the items, then clears IsLoading and notifies bindings.
            devicesWatcher = model.JalleNex.Devices.CreateWatcher(d =>
                {
                    UpdateDevices(d);
                    iIsLoading = false;
                    RaisePropertyChanged(() => IsLoading);
                }
            );

            statusWatcher = model.JalleNex.Status.CreateWatcher(status => 
                {
                    // Checked before iIsLoggedIn is updated, so the cookie message goes out only
                    // on a logged-in to logged-out change. A first status that is already logged
                    // out sends nothing, because iIsLoggedIn starts false.
                    if (iIsLoggedIn && !status.AuthStatus.IsLoggedIn)
                    {
                        ClearCookies();
                    }

                    iIsLoggedIn = status.AuthStatus.IsLoggedIn;
                    RaisePropertyChanged(() => IsLoggedIn);

                    // The Url setter raises nothing, so bindings learn of a new Url only from this
                    // watcher.
                    iUrl = status.Uri;
                    RaisePropertyChanged(() => Url);

                    // The username's setter is private, so this watcher raises the change itself.
                    PeldevioUsername = status.AuthStatus.Email;
                    RaisePropertyChanged(() => PeldevioUsername);
                }
            );
        }

        private bool iIsLoading;
        private bool iIsLoggedIn;
        private bool iIsEmpty;
        private string iUrl;
        private readonly IDisposable devicesWatcher;
        private readonly IDisposable statusWatcher;

        public string Url
        {
            get { return iUrl; }
            set { iUrl = value; }
        }

        public bool Finish(Uri aUri)
        {
            // Hands the URI to the model's login and returns whatever that returns.
            return model.JalleNex.Login(aUri);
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
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    devicesWatcher.Dispose();
                    statusWatcher.Dispose();

                    // Null until the first device list arrives.
                    if (iCloudAssociationItems != null)
                    {
                        foreach (var item in iCloudAssociationItems)
                        {
                            item.Dispose();
                        }
                        // Cleared so CloudAssociations is empty after disposal.
                        iCloudAssociationItems.Clear();
                    }

                    iTabLoaded.Dispose();
                }
            }
        }

        #endregion IDisposable

        public string PeldevioUsername { get; private set; }

        #region Peldevio Associated Devices

        IEnumerable<IAssociatedLocalDevice> iCloudAssociations;

        List<CloudAssociationItem> iCloudAssociationItems;

        private void UpdateDevices(IEnumerable<IAssociatedLocalDevice> devices)
        {
            // Every previous item is disposed before replacements are built, so no list's items
            // outlive the next update.
            if (iCloudAssociationItems != null)
            {
                foreach (var item in iCloudAssociationItems)
                {
                    item.Dispose();
                }
            }
            
            // Sorted by ModelName, then ProductId, and each item's index is its position after
            // sorting. For example, devices A/2, A/1, B/1 become A/1 at 0, A/2 at 1 and B/1 at 2.
            // Each item is given the model's JalleNex.Refresh.
            iCloudAssociationItems = devices
                .OrderBy(d => d.ModelName)
                .ThenBy(d => d.ProductId)
                .Select((itm, idx) => new CloudAssociationItem(itm, idx, model.JalleNex.Refresh))
                .ToList();

            // True when the device list is empty.
            iIsEmpty = !iCloudAssociationItems.Any();
            RaisePropertyChanged(() => IsEmpty);
            RaisePropertyChanged(() => CloudAssociations);
        }

        public IEnumerable<CloudAssociationItem> CloudAssociations 
        {
            // Null until the first device list arrives.
            get { return iCloudAssociationItems; }
        }

        public bool IsLoggedIn
        {
            get { return iIsLoggedIn; }
        }

        public ICommand CommandAccountLogout
        {
            get {
                return new MvxCommand (
                    () => { 
                        // Only asks the model to log out. Cookie clearing follows in the status
                        // watcher once the status reports the logout.
                        model.JalleNex.Logout();
                    }
                );
            }
        }

        private void ClearCookies()
        {
            // Publishes a logout message carrying this view model and the model's cookie domains.
            Mvx.Resolve<IMvxMessenger>().Publish(new CloudAuthLogoutMessage(this, model.JalleNex.CookieDomains));
        }

        #endregion Peldevio Auth

        #region Peldevio Labs Tab

        public bool IsLoading
        {
            get { return iIsLoading; }
        }

        public bool IsEmpty
        {
            get { return iIsEmpty; }
        }

        public override bool IsRoot
        {
            get { return false; }
        }

        public string Title
        {
            get { return Mvx.Resolve<ILocalisedTextProvider>().Text(kTabPeldevioLabs, "Services"); }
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

        #region ISettingsTabViewModel

        public IObservable<bool> TabLoaded
        {
            get { return iTabLoaded; }
        }

        #endregion ISettingsTabViewModel

        #endregion Peldevio Labs Tab

        public ICommand CommandOpenPeldevioLabs
        {
            get {
                return new MvxCommand (
                    () => {
                        // The null-conditional gives null when there is no override value, and
                        // then nothing is published.
                        var peldevioLabsUrl = model.FeedOverrides.Value?.PeldevioLabsHomePage;
                        if (peldevioLabsUrl != null)
                        {
                            Mvx.Resolve<IMvxMessenger>().Publish(new OpenInPlatformBrowserMessage(this, peldevioLabsUrl));
                        }
                    }
                );
            }
        }
    }
}
