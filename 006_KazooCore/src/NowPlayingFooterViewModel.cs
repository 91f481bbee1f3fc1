/*
 * Now-playing footer that opens the fullscreen now-playing view from its own command, or when a
 * messenger request names that view model's type. It subscribes on the main thread when built. The
 * subscription token is released in Dispose, after the base class has released its room watchers.
 */
using System;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

using Kazoo.Core;
using Kazoo.Core.Models;

namespace Kazoo.Core
{
    public class NowPlayingFooterViewModel : NowPlayingViewModel
    {
        /// <summary>
        /// Keeping the token in a field holds the subscription until Dispose ends it.
        /// </summary>
        private readonly MvxSubscriptionToken iRequestShowViewModelToken;

        public NowPlayingFooterViewModel(IModel aModel)
            : base(aModel)
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            this.iRequestShowViewModelToken = messenger.SubscribeOnMainThread<MessageRequestViewModel>(OnMessageRequestViewModel);
        }

        private bool disposed = false;

        protected override void Dispose(Boolean disposing)
        {
            // The base releases its room controllers and watchers first, whatever the flag here
            // says.
            base.Dispose(disposing);
            if (disposing)
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                    this.iRequestShowViewModelToken.Dispose();
                }
            }
        }

        private void OnMessageRequestViewModel(MessageRequestViewModel message)
        {
            // Requests for any other view model type are ignored here.
            if (message.ViewModel == typeof (NowPlayingFullscreenViewModel))
            {
                this.ShowViewModel<NowPlayingFullscreenViewModel>();
            }
        }

        public ICommand CommandSet
        {
            get
            {
                // Each read of the property returns a new command that shows the fullscreen view.
                return new MvxCommand(() => { this.ShowViewModel<NowPlayingFullscreenViewModel>(); });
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
