/*
 * Error page for a streaming service, chosen by the service id in its navigation parameters. After
 * initialisation it subscribes to that service's combined state and republishes the status message
 * as Status. Username, Password and DefaultLoginDetails read and write per-service settings on the
 * model, selected by the same id. Retry asks the service to log in again only if it supports
 * username and password login, and Logout logs the service out.
 */
using System;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;

using CyreTro.Os.App;

using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

using StreamingService;

namespace Kazoo.Core
{
    public class ErrorViewModel : NavigableViewModel<StreamingServiceNavigationParameters>, IDisposable
    {
        private readonly IModel iModel;
        /// <summary>
        /// Null until OnInitialised. Every property and command below depends on it.
        /// </summary>
        private string iServiceId;
        /// <summary>
        /// Created in OnInitialised and released in Dispose. The null-conditional call covers
        /// disposal before initialisation.
        /// </summary>
        private IDisposable iStatusWatcher;
        private string iStatus;
        private bool disposed;

        public ErrorViewModel(IModel aModel) : base(aModel)
        {
            this.iModel = aModel;
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acts only on explicit disposal and only once, guarded by the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    this.iStatusWatcher?.Dispose();
                    this.iStatusWatcher = null;
                }
            }
        }
        #endregion IDisposable

        public override bool IsRoot => true;

        public string Username
        {
            get
            {
                // Each known id reads its own setting. Any other id asserts and returns an empty
                // string.
                if (iServiceId == "tidalhifi.com") return this.iModel.Settings.TidalUsername;
                else if (iServiceId == "qobuz.com") return this.iModel.Settings.QobuzUsername;
                else if (iServiceId == "tunein.com") return this.iModel.Settings.TuneInUsername;
                else if (iServiceId == "lorvonor.com") return this.iModel.Settings.LorvoNorUsername;
                else Do.Assert(false); return string.Empty;
            }
            set
            {
                // With an unknown id the value is discarded and no assert is made, unlike the
                // getter.
                if (iServiceId == "tidalhifi.com") this.iModel.Settings.TidalUsername = value;
                else if (iServiceId == "qobuz.com") this.iModel.Settings.QobuzUsername = value;
                else if (iServiceId == "tunein.com") this.iModel.Settings.TuneInUsername = value;
                else if (iServiceId == "lorvonor.com") this.iModel.Settings.LorvoNorUsername = value;
            }
        }

        public string Password
        {
            get
            {
                if (iServiceId == "tidalhifi.com") return this.iModel.Settings.TidalPassword;
                else if (iServiceId == "qobuz.com") return this.iModel.Settings.QobuzPassword;
                else if (iServiceId == "tunein.com") return this.iModel.Settings.TuneInPassword;
                else if (iServiceId == "lorvonor.com") return this.iModel.Settings.LorvoNorPassword;
                else Do.Assert(false); return string.Empty;
            }
            set
            {
                if (iServiceId == "tidalhifi.com") this.iModel.Settings.TidalPassword = value;
                else if (iServiceId == "qobuz.com") this.iModel.Settings.QobuzPassword = value;
                else if (iServiceId == "tunein.com") this.iModel.Settings.TuneInPassword = value;
                else if (iServiceId == "lorvonor.com") this.iModel.Settings.LorvoNorPassword = value;
            }
        }

        public bool DefaultLoginDetails
        {
            get
            {
                // With an unknown id the getter asserts and returns false.
                if (iServiceId == "tidalhifi.com") return this.iModel.Settings.TidalDefaultCredentials;
                else if (iServiceId == "qobuz.com") return this.iModel.Settings.QobuzDefaultCredentials;
                else if (iServiceId == "tunein.com") return this.iModel.Settings.TuneInDefaultCredentials;
                else if (iServiceId == "lorvonor.com") return this.iModel.Settings.LorvoNorDefaultCredentials;
                else Do.Assert(false); return false;
            }
            set
            {
                if (iServiceId == "tidalhifi.com") this.iModel.Settings.TidalDefaultCredentials = value;
                else if (iServiceId == "qobuz.com") this.iModel.Settings.QobuzDefaultCredentials = value;
                else if (iServiceId == "tunein.com") this.iModel.Settings.TuneInDefaultCredentials = value;
                else if (iServiceId == "lorvonor.com") this.iModel.Settings.LorvoNorDefaultCredentials = value;
            }
        }

        public string ServiceId => iServiceId;

        public string Status => iStatus;

        public string ServiceName
        {
            get
            {
                if (iServiceId == "tidalhifi.com") return "TIDAL";
                else if (iServiceId == "qobuz.com") return "Qobuz";
                else if (iServiceId == "tunein.com") return "TuneIn";
                else if (iServiceId == "lorvonor.com") return "LorvoNor";
                else Do.Assert(false); return string.Empty;
            }
        }

        #region CommandRetry
        /// <summary>
        /// Each read of the property builds a new command.
        /// </summary>
        public ICommand CommandRetry
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The service is looked up by id through the model at execution time.
                    var service = this.iModel.GetStreamingServiceFor(iServiceId);

                    bool supportsUsernamePasswordLogin = false;
                    // The flag is read inside the using block, so Relogin runs only if the
                    // subscription has delivered true by that point. The subscription is disposed
                    // at the end of the block in every case.
                    using (service.SupportsUsernamePasswordLogin.Subscribe(x => supportsUsernamePasswordLogin = x))
                    {
                        if (supportsUsernamePasswordLogin)
                        {
                            service.UsernamePasswordHandler.Relogin();
                        }
                    }
                });
            }
        }
        #endregion

        #region CommandLogout
        public ICommand CommandLogout
        {
            get
            {
                return new MvxCommand(() =>
                {
                    var service = this.iModel.GetStreamingServiceFor(iServiceId);
                    // Logout is called with no check of the login type.
                    service.Logout();
                });
            }
        }
        #endregion

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Must be set before the service lookup below, which branches on it.
            this.iServiceId = this.Parameters.ServiceId;

            IStreamingService service = null;
            // Picks the service from the model's dedicated properties for each known id.
            if (iServiceId == "tidalhifi.com") service = this.iModel.Tidal;
            else if (iServiceId == "qobuz.com") service = this.iModel.Qobuz;
            else if (iServiceId == "tunein.com") service = this.iModel.TuneIn;
            else if (iServiceId == "lorvonor.com") service = this.iModel.LorvoNor;
            else Do.Assert(false);

            // subscribe on combined state and show actual login status not just hi-fi
            this.iStatusWatcher = service.CombinedState.Subscribe(state =>
            {
                // The message is stored before the notification, so bindings read the new value.
                this.iStatus = state.StatusMessage;
                this.RaisePropertyChanged(() => Status);
            });
        }
    }
}
