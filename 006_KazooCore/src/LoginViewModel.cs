/*
 * Drives the login screen for one streaming service, chosen by the ServiceId navigation parameter.
 * OnInitialised stores that id and subscribes to the service's combined state and its preferred
 * login method. For one service id it also starts a registration whose callback sets BannerUrl.
 * Username, Password and DefaultLoginDetails read and write per-service settings by switching on
 * the stored id, so they only make sense after OnInitialised. CommandLogin either logs in with the
 * stored credentials or opens the OAuth view model, depending on the last preferred method
 * received. The subscriptions and the registration all go into one CompositeDisposable, which
 * Dispose releases once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;

using CyreTro.Os.App;

using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

using garviZo;
using StreamingService;

namespace Kazoo.Core
{
    /// <summary>
    /// The navigation parameters carry the service id, and IDisposable lets the owner release the
    /// subscriptions made in OnInitialised.
    /// </summary>
    public class LoginViewModel : NavigableViewModel<StreamingServiceNavigationParameters>, IDisposable
    {
        /// <summary>
        /// Set from Parameters.ServiceId in OnInitialised. Until then it is null, so every
        /// per-service property falls through to its assert branch.
        /// </summary>
        private string iServiceId;

        /// <summary>
        /// Holds the dispose handler, the registration object and both subscriptions, so disposing
        /// it ends all of them together.
        /// </summary>
        private readonly CompositeDisposable disposables;

        /// <summary>
        /// The last StatusMessage from the service's combined state, exposed through Status.
        /// </summary>
        private string iStatus;

        /// <summary>
        /// Created only for one service id. For every other id it stays null and its callback is
        /// never wired.
        /// </summary>
        private TidalRegistration iTidalRegistration;
        /// <summary>
        /// Wraps the registration callback's work in WhenNotDisposed. It is added to disposables,
        /// so disposing the view model disposes it too.
        /// </summary>
        private readonly DisposeHandler iDisposeHandler;

        private string iBannerUrl;

        /// <summary>
        /// Makes Dispose idempotent: a second call skips disposing the collection again.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Set only by the PreferredLoginMethod subscription. Until a value arrives it keeps the
        /// enum's default value.
        /// </summary>
        private ECredentialsType credentialsType;

        public LoginViewModel(IModel aModel)
            : base(aModel)
        {
            iDisposeHandler = new DisposeHandler();

            disposables = new CompositeDisposable();
            // The dispose handler is the first item in the collection, so it is disposed together
            // with everything added later.
            disposables.Add(iDisposeHandler);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work. A call with false releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    disposables.Dispose();
                }
            }
        }

        public override bool IsRoot
        {
            get { return true; }
        }

        /// <summary>
        /// Maps the current service id onto that service's own settings entry. An id that matches
        /// none of the five branches asserts and reads as an empty string.
        /// </summary>
        public string Username
        {
            get
            {
                if (iServiceId == "tidalhifi.com")
                {
                    return Model.Settings.TidalUsername;
                }
                else if (iServiceId == "qobuz.com")
                {
                    return Model.Settings.QobuzUsername;
                }
                else if (iServiceId == "tunein.com")
                {
                    return Model.Settings.TuneInUsername;
                }
                else if (iServiceId == "lorvonor.com")
                {
                    return Model.Settings.LorvoNorUsername;
                }
                else if (iServiceId == "deezer.com")
                {
                    return Model.Settings.DeezerUsername;
                }
                // Reached for a null or unknown id. The empty string makes CanLogin false.
                Do.Assert(false);
                return string.Empty;
            }
            set
            {
                if (iServiceId == "tidalhifi.com")
                {
                    Model.Settings.TidalUsername = value;
                }
                else if (iServiceId == "qobuz.com")
                {
                    Model.Settings.QobuzUsername = value;
                }
                else if (iServiceId == "tunein.com")
                {
                    Model.Settings.TuneInUsername = value;
                }
                else if (iServiceId == "lorvonor.com")
                {
                    Model.Settings.LorvoNorUsername = value;
                }
                else if (iServiceId == "deezer.com")
                {
                    Model.Settings.DeezerUsername = value;
                }
                // CanLogin depends on this value, so bindings are told to re-read it after every
                // set, even when the id matched no branch and nothing was stored.
                RaisePropertyChanged(() => CanLogin);
            }
        }

        /// <summary>
        /// Works like Username, but against the per-service password settings.
        /// </summary>
        public string Password
        {
            get
            {
                if (iServiceId == "tidalhifi.com")
                {
                    return Model.Settings.TidalPassword;
                }
                else if (iServiceId == "qobuz.com")
                {
                    return Model.Settings.QobuzPassword;
                }
                else if (iServiceId == "tunein.com")
                {
                    return Model.Settings.TuneInPassword;
                }
                else if (iServiceId == "lorvonor.com")
                {
                    return Model.Settings.LorvoNorPassword;
                }
                else if (iServiceId == "deezer.com")
                {
                    return Model.Settings.DeezerPassword;
                }
                Do.Assert(false);
                return string.Empty;
            }
            set
            {
                if (iServiceId == "tidalhifi.com")
                {
                    Model.Settings.TidalPassword = value;
                }
                else if (iServiceId == "qobuz.com")
                {
                    Model.Settings.QobuzPassword = value;
                }
                else if (iServiceId == "tunein.com")
                {
                    Model.Settings.TuneInPassword = value;
                }
                else if (iServiceId == "lorvonor.com")
                {
                    Model.Settings.LorvoNorPassword = value;
                }
                else if (iServiceId == "deezer.com")
                {
                    Model.Settings.DeezerPassword = value;
                }
                RaisePropertyChanged(() => CanLogin);
            }
        }

        /// <summary>
        /// A per-service flag kept in the settings in the same way as Username. Unlike Username and
        /// Password, setting it raises no change notification.
        /// </summary>
        public bool DefaultLoginDetails
        {
            get
            {
                if (iServiceId == "tidalhifi.com")
                {
                    return Model.Settings.TidalDefaultCredentials;
                }
                else if (iServiceId == "qobuz.com")
                {
                    return Model.Settings.QobuzDefaultCredentials;
                }
                else if (iServiceId == "tunein.com")
                {
                    return Model.Settings.TuneInDefaultCredentials;
                }
                else if (iServiceId == "lorvonor.com")
                {
                    return Model.Settings.LorvoNorDefaultCredentials;
                }
                else if (iServiceId == "deezer.com")
                {
                    return Model.Settings.DeezerDefaultCredentials;
                }
                Do.Assert(false);
                return false;
            }
            set
            {
                if (iServiceId == "tidalhifi.com")
                {
                    Model.Settings.TidalDefaultCredentials = value;
                }
                else if (iServiceId == "qobuz.com")
                {
                    Model.Settings.QobuzDefaultCredentials = value;
                }
                else if (iServiceId == "lorvonor.com")
                {
                    Model.Settings.LorvoNorDefaultCredentials = value;
                }
                else if (iServiceId == "deezer.com")
                {
                    Model.Settings.DeezerDefaultCredentials = value;
                }
            }
        }

        public string ServiceId
        {
            get { return iServiceId; }
        }

        public string Status
        {
            get { return iStatus; }
        }

        /// <summary>
        /// IsOAuthLogin and IsUsernamePasswordLogin are never both true. Both are false when
        /// credentialsType is eNone.
        /// </summary>
        public bool IsOAuthLogin
        {
            get { return (credentialsType == ECredentialsType.eOAuth); }
        }

        public bool IsUsernamePasswordLogin
        {
            get { return (credentialsType == ECredentialsType.eUsernamePassword); }
        }

        /// <summary>
        /// True when the service is listed as supporting OAuth but the preferred method received is
        /// still username and password.
        /// </summary>
        public bool ShowUpgradeNotice
        {
            get { return StreamingServiceHelpers.kServicesSupportingOAuth.Contains(iServiceId) && IsUsernamePasswordLogin; }
        }

        public string ServiceName
        {
            get { return StreamingServiceHelpers.GetServiceNameFromId(iServiceId); }
        }

        /// <summary>
        /// For username and password, both fields must be non-empty: a username with an empty
        /// password gives false. OAuth needs no input here, so it gives true. Any other method
        /// gives false.
        /// </summary>
        public bool CanLogin
        {
            get
            {
                if (IsUsernamePasswordLogin)
                {
                    return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
                }
                else if (IsOAuthLogin)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public ICommand CommandBanner
        {
            // A new command is built on each read, and it runs OpenPeldevioUrl.
            get { return new MvxCommand(OpenPeldevioUrl); }
        }

        public string BannerUrl
        {
            get { return iBannerUrl; }
            set
            {
                iBannerUrl = value;
                RaisePropertyChanged(() => BannerUrl);
            }
        }

        /// <summary>
        /// A new command is built on each read. The PreferredLoginMethod subscription raises
        /// CommandLogin by name, so bound views fetch a fresh one.
        /// </summary>
        public ICommand CommandLogin
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // CanLogin is checked again when the command runs, because the command is
                    // created without a can-execute condition.
                    if (CanLogin)
                    {
                        if (credentialsType == ECredentialsType.eUsernamePassword)
                        {
                            // Username and Password read the settings-backed values for this
                            // service id, so the stored credentials are what get passed to Login.
                            Model.GetStreamingServiceFor(iServiceId).UsernamePasswordHandler.Login(Username, Password, true);
                        }
                        else if (credentialsType == ECredentialsType.eOAuth)
                        {
                            StreamingServiceNavigationParameters parameters = new StreamingServiceNavigationParameters()
                            {
                                ServiceId = iServiceId
                            };
                            // The OAuth flow runs in its own view model, which receives only the
                            // service id.
                            ShowViewModel<OAuthLoginViewModel, StreamingServiceNavigationParameters>(parameters);
                        }
                        else
                        {
                            Do.Assert(false, "Codepath should not be reached.");
                        }

                        // The event is tracked on both branches, after the login call or the
                        // navigation has started.
                        Model.Track("StreamingServiceAction",
                            new Dictionary<string, string> { { "Action", "Login" } });
                    }
                });
            }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Must be set before any per-service property is read. Bindings that read those
            // properties earlier hit the assert branches.
            iServiceId = Parameters.ServiceId;

            IStreamingService streamingService = Model.GetStreamingServiceFor(iServiceId);

            if (iServiceId == "tidalhifi.com")
            {
                // The registration gets TidalRegistrationCallback, whose success flag decides
                // BannerUrl.
                iTidalRegistration = new TidalRegistration(Model.House, Model.RegistrationEndpoint,
                    System.DateTime.Now, Model.Settings.InstallId, TidalRegistrationCallback, Model.Log, 3000u);
                // Added to disposables so it is released together with the view model.
                disposables.Add(iTidalRegistration);
            }

            // Every state update, not only a failed one, replaces the status text and clears this
            // service's stored password in the settings.
            var statusSubscription = streamingService.CombinedState.Subscribe((StreamingServiceStateCollection aStatus) =>
            {
                iStatus = aStatus.StatusMessage;
                Password = string.Empty;
                // The Password setter raises only CanLogin, so Password and Status are raised here
                // for their own bindings.
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => Status);
            });
            disposables.Add(statusSubscription);

            // Maps the service's preferred method onto credentialsType. Any value other than OAuth
            // or UsernamePassword becomes eNone, which makes CanLogin false.
            var preferredLoginMethodSubscription = streamingService.PreferredLoginMethod.Subscribe((EPreferredLoginMethod loginMethod) =>
            {
                switch (loginMethod)
                {
                    case EPreferredLoginMethod.OAuth:
                        credentialsType = ECredentialsType.eOAuth;
                        break;
                    case EPreferredLoginMethod.UsernamePassword:
                        credentialsType = ECredentialsType.eUsernamePassword;
                        break;
                    default:
                        credentialsType = ECredentialsType.eNone;
                        break;
                }

                // Every property that derives from credentialsType is raised by name after each
                // change.
                RaisePropertyChanged("CanLogin");
                RaisePropertyChanged("IsOAuthLogin");
                RaisePropertyChanged("CommandLogin");
                RaisePropertyChanged("IsUsernamePasswordLogin");
            });
            disposables.Add(preferredLoginMethodSubscription);
        }

        /// <summary>
        /// Logs the result first, then updates BannerUrl only through the dispose handler. A banner
        /// is set only when the result is true and the job has both a Url and a BannerUrl. Every
        /// other case sets BannerUrl to null, so no earlier banner remains.
        /// </summary>
        void TidalRegistrationCallback(bool aResult)
        {
            Model.Log.Write(String.Format("TidalRegistrationCallback result={0}", aResult));
            iDisposeHandler.WhenNotDisposed(() =>
            {
                if (aResult)
                {
                    // Action.Value is read only on success. For example, a job with a BannerUrl
                    // but an empty Url still clears the banner.
                    Job job = iTidalRegistration.Action.Value;
                    if (!String.IsNullOrEmpty(job.Url) && !String.IsNullOrEmpty(job.BannerUrl))
                    {
                        Model.Log.Write(String.Format("TidalRegistrationCallback banner URL={0}", job.BannerUrl));
                        BannerUrl = job.BannerUrl;
                    }
                    else
                    {
                        Model.Log.Write(String.Format("TidalRegistrationCallback banner URL={0}", job.BannerUrl));
                        BannerUrl = null;
                    }
                }
                else
                {
                    BannerUrl = null;
                }
            });
        }

        /// <summary>
        /// Bound through CommandBanner.
        /// </summary>
        private void OpenPeldevioUrl()
        {
            ShowViewModel<RegisterNotificationViewModel>();
        }
    }
}
