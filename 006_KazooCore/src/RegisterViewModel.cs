/*
 * Modal registration prompt that shows a URL only when the registration model asks for forced
 * contact. It watches the registration action, then asks the model to refresh and ignores the
 * callback. Closing without first running the finished command logs a message and defers the
 * reminder; in both cases the modal closes. Disposing stops the action watch.
 */
using System;

namespace Kazoo.Core
{
    using System.Windows.Input;

    using Kazoo.Core.ViewModels.Types;

    using garviZo;

    using MvvmCross.Core.ViewModels;

    using CyreTro.Os.App;

    /**
     * Protocol on a General Release:
     * 1. Call iModel.Registration.Refresh
     * 2. If model returns URL then we notify the user
     */
    public class RegisterViewModel : SuspendableMvxViewModel, IDisposable, IModalViewModel
    {
        private readonly IDisposable iWatcher;
        private bool iFinished;
        private IModel iModel;
        private bool disposed;

        public RegisterViewModel(IModel aModel)
        {
            this.iModel = aModel;

            this.iWatcher = aModel.Registration.Action.CreateWatcher(
                j =>
                    {
                        // if we receive a new URI we should display it, but only if contact is forced
                        if (j != null && j != Job.Empty && !string.IsNullOrEmpty(j.Url) && j.ForcedContact)
                        {
                            // A new URL resets the finished flag, so the next close defers again
                            // until the finished command runs.
                            this.iFinished = false;
                            aModel.Log.Write("Registration URL:" + j.Url);
                            this.Url = j.Url;
                            // Url has a private setter with no notification, so the change is
                            // raised here for bound views.
                            this.RaisePropertyChanged(() => this.Url);
                        }
                    });

            // Url is set only by the watcher above, so the refresh callback's result is ignored.
            aModel.Registration.Refresh(
                true,
                r =>
                {
                });
        }

        public ICommand CommandClose
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        if (!this.iFinished)
                        {
                            this.iModel.Log.Write("Registration: Remind Me Later");
                            this.iModel.Registration.RemindMeLater();
                        }

                        this.Close(this);
                    });
            }
        }

        public ICommand CommandIsFinished
        {
            get
            {
                return new MvxCommand(()
                 =>
                 {
                     this.iModel.Log.Write("Registration: Finished");
                     this.iFinished = true;
                 });
            }
        }

        public string Url { get; private set; }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // A repeat disposal returns here, so the watcher is disposed only once.
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.iWatcher.Dispose();
        }
    }
}
