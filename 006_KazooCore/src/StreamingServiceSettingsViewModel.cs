/*
 * Shows the signed-in account for one streaming service and lets the user log out of it.
 * OnInitialised reads the service id from the navigation parameters and subscribes to the
 * service's current username, pushing each new value to Account; the subscription lives until
 * Dispose. Logout finds the tile with the same id, logs it out, records a tracking event and
 * closes the modal.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;
using StreamingService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Kazoo.Core
{
    public class StreamingServiceSettingsViewModel : NavigableViewModel<StreamingServiceNavigationParameters>, IModalViewModel, IDisposable
    {
        string iServiceId;
        IDisposable iCredentialsWatcher;
        string iUsername;
        bool disposed = false;

        public StreamingServiceSettingsViewModel(IModel aModel)
            : base(aModel)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the username subscription once; further calls, or calls with disposing false,
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    if (iCredentialsWatcher != null)
                    {
                        iCredentialsWatcher.Dispose();
                        iCredentialsWatcher = null;
                    }
                }
            }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // ServiceId must be set before initialisation, because the service lookup, ServiceName
            // and CommandLogout all key on it.
            Do.Assert(Parameters.ServiceId != null);
            iServiceId = Parameters.ServiceId;
            var lService = iModel.GetStreamingServiceFor(iServiceId);
            iCredentialsWatcher = lService.CurrentUsername.Subscribe(v =>
            {
                iUsername = v;
                RaisePropertyChanged(() => Account);
            });
        }

        public string Account
        {
            get { return iUsername; }
        }

        public string ServiceName
        {
            get
            {
                // The service is looked up again on each read rather than cached, and the display
                // name comes from the service's own id.
                var lService = iModel.GetStreamingServiceFor(iServiceId);
                return StreamingServiceHelpers.GetServiceNameFromId(lService.ServiceId);
            }
        }

        public ICommand CommandLogout
        {
            get
            {
                Do.Assert(iServiceId != null);

                return new MvxCommand(() =>
                {
                    // First throws if no tile has this id, so the service must still have a tile
                    // when the command runs.
                    var lTile = iModel.Tiles.Tiles.First(t => t.Id == iServiceId);
                    lTile.Logout();
                    iModel.Track(TrackingCategories.StreamingServiceAction, new Dictionary<string, string>
                        {
                            { TrackingAttributes.Action, TrackingValuesStreamingService.Logout }
                        });
                    Close(this);
                });
            }
        }

        public ICommand CommandCancel
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Close(this);
                });
            }
        }

        public override bool IsRoot
        {
            get
            {
                return false;
            }
        }
    }
}
