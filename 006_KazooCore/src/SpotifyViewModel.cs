/*
 * Backs a modal that sends the user to Spotify. Each command resolves the app store handler, asks
 * it to open the store app, the store installer page or a help web link, and then closes the
 * modal. When the handler cannot be resolved, the failure is written to the model's log instead,
 * and the modal still closes. No state is kept between calls.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Input;

namespace Kazoo.Core
{
    public class SpotifyViewModel : SuspendableMvxViewModel, IModalViewModel
    {
        const string kHelpUri = "https://spotify.com/connect";
        /// <summary>
        /// Resolves the handler only when the container has a registration, otherwise yields null;
        /// the commands below resolve it themselves with TryResolve.
        /// </summary>
        IModelAppStoreHandler Handler
        {
            get => Mvx.CanResolve<IModelAppStoreHandler>() ? Mvx.Resolve<IModelAppStoreHandler>() : null;
        }

        public ICommand CommandOpenSpotifyApp
        {
            get
            {
                // A new command is built on every read of the property, so each binding holds its
                // own instance.
                return new MvxCommand(() =>
                {
                    IModelAppStoreHandler lHandler;
                    if (Mvx.TryResolve<IModelAppStoreHandler>(out lHandler))
                    {
                        // Opens the installer page only when install state can be queried and
                        // Spotify is absent; when CanQueryAppInstallationState is false, the store
                        // app is opened regardless.
                        if (lHandler.CanQueryAppInstallationState &&
                            !lHandler.IsAppInstalled(EStoreApp.Spotify))
                        {
                            lHandler.OpenStoreInstallerPage(EStoreApp.Spotify);
                        }
                        else
                        {
                            lHandler.OpenStoreApp(EStoreApp.Spotify);
                        }
                    }
                    else
                    {
                        var lModel = Mvx.Resolve<IModel>();
                        lModel.Log.Write("Open Spotify failed: cannot resolve IModelAppStoreHandler");
                    }
                    // Runs on both branches, so the modal closes whether or not anything was
                    // opened.
                    Close(this);
                });
            }
        }

        public ICommand CommandOpenSpotifyInstallerPage
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IModelAppStoreHandler lHandler;
                    if (Mvx.TryResolve<IModelAppStoreHandler>(out lHandler))
                    {
                        lHandler.OpenStoreInstallerPage(EStoreApp.Spotify);
                    }
                    else
                    {
                        var lModel = Mvx.Resolve<IModel>();
                        lModel.Log.Write("Open Spotify installer page failed: cannot resolve IModelAppStoreHandler");
                    }
                    Close(this);
                });
            }
        }

        public ICommand CommandOpenSpotifyHelpPage
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IModelAppStoreHandler lHandler;
                    if (Mvx.TryResolve<IModelAppStoreHandler>(out lHandler))
                    {
                        lHandler.OpenWebLink(kHelpUri);
                    }
                    else
                    {
                        var lModel = Mvx.Resolve<IModel>();
                        lModel.Log.Write("Open Spotify help page failed: cannot resolve IModelAppStoreHandler");
                    }
                    Close(this);
                });
            }
        }

        public ICommand CommandClose
        {
            get
            {
                return new MvxCommand(() => { Close(this); });
            }
        }

        public SpotifyViewModel()
        {
        }
    }
}
