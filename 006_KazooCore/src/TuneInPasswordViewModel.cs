/*
 * Takes a TuneIn password from the user and checks it against the current TuneIn endpoint. A
 * subscription keeps the latest endpoint from the model, or null when it is not a TuneIn endpoint.
 * Typed text is written straight to settings. The login command verifies it asynchronously and
 * moves the result back onto the model's watchable thread. Success copies the stored password onto
 * the endpoint and closes the view; failure clears the password and sets the failure flag.
 */
using System;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using CyreTro.MediaEndpoint.Support;
using CyreTro.TuneIn.MediaEndpoint;
using Kazoo.Core.Models;

using System.Windows.Input;

namespace Kazoo.Core
{
    public class TuneInPasswordViewModel : NavigableViewModel<NavigationParameters>, IDisposable
    {
        private bool iPasswordVerificationFailed;
        private readonly IDisposable endpointWatcher;
        private ITuneInEndpoint endpoint;

        public TuneInPasswordViewModel(IModel aModel)
            : base(aModel)
        {
            iPasswordVerificationFailed = false;

            // The `as` cast gives null for other endpoint kinds, which turns CanLogin false; the
            // subscription is released in Dispose.
            endpointWatcher = Model.TuneIn.Endpoint.Subscribe(ep => endpoint = ep as ITuneInEndpoint);

        }

        public string Username
        {
            get
            {
                // Empty when there is no endpoint or when it does not expose a username through
                // the favouriting interface.
                return (endpoint as IFavouritingRequiresAuthenticationEndpoint)?.Username ?? string.Empty;
            }
        }
        public string Password
        {
            get
            {
                return Model.Settings.TuneInPassword;
            }

            set
            {
                Model.Settings.TuneInPassword = value;
                // Any edit clears an earlier failure. CommandLogin is raised so that the binding
                // fetches a new command whose CanExecute reads the new CanLogin.
                iPasswordVerificationFailed = false;
                RaisePropertyChanged(() => PasswordVerificationFailed);
                RaisePropertyChanged(() => CanLogin);
                RaisePropertyChanged(() => CommandLogin);
            }
        }

        public bool CanLogin
        {
            get
            {
                // Verifying needs the endpoint as well as a password.
                return endpoint != null && !string.IsNullOrEmpty(Password);
            }
        }

        public bool PasswordVerificationFailed
        {
            get
            {
                return iPasswordVerificationFailed;
            }
        }

        public ICommand CommandLogin
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Verify yields a task; the continuation may run on another thread, so it only
                    // schedules the result handling onto the model's watchable thread.
                    endpoint.Verify(Password).ContinueWith(t =>
                    {
                        Model.WatchableThread.Schedule(() =>
                        {
                            if (t.Result == true)
                            {
                                // The endpoint gets the password only after verification has
                                // returned true.
                                endpoint.Password = Model.Settings.TuneInPassword;
                                Close(this);
                            }
                            else
                            {
                                // Clearing the password through the setter resets the failure
                                // flag, so it is set after, and the raise below reports it.
                                Password = string.Empty;
                                iPasswordVerificationFailed = true;
                                RaisePropertyChanged(() => PasswordVerificationFailed);
                                RaisePropertyChanged(() => Password);
                                RaisePropertyChanged(() => CanLogin);
                            }
                        });
                    });
                },
                    () => CanLogin);
            }
        }

        public ICommand CommandClose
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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the endpoint subscription made in the constructor.
                endpointWatcher.Dispose();
            }
        }
    }
}
