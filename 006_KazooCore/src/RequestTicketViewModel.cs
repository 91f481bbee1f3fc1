/*
 * Decides whether the user may file enhancement or problem tickets, and exposes commands that open
 * the ticket submission screen. Two watchers each feed one flag: one from update availability
 * combined with the app's release quality, and one from a feed override that allows any
 * submission. Whenever either flag changes, CanCreateTicket is re-raised and both commands
 * re-check whether they can run. Construction also starts an update check and ignores its result.
 */
using System;

namespace Kazoo.Core
{
    using System.Windows.Input;

    using Kazoo.Core.Models;
    using Kazoo.Core.ViewModels.Types;

    using Peldevio.Ticketing;
    using ohAutoUpdate;

    using MvvmCross.Core.ViewModels;

    using CyreTro.Os.App;
    using CyreTro.Xen;

    public class RequestTicketViewModel : SuspendableMvxViewModel, IDisposable
    {
        private readonly IDisposable iWatcherUpdates;
        private readonly IDisposable iWatcherFeedOverrides;

        private bool iCanCreateTicket;
        private MvxCommand iCommandCreateEnhancementTicket;
        private MvxCommand iCommandCreateProblemTicket;
        private bool disposed;
        /// <summary>
        /// Set from feed overrides. When true, it allows tickets whatever the update state or
        /// release quality.
        /// </summary>
        private bool allowTicketsFeedOverride = false;

        public RequestTicketViewModel(IModel aModel)
        {
            this.iCanCreateTicket = false;

            this.iWatcherFeedOverrides = aModel.FeedOverrides.CreateWatcher(
                overrides =>
                    {
                        this.allowTicketsFeedOverride = overrides.TicketingAllowAnySubmissions;
                        this.RaisePropertyChanged(() => this.CanCreateTicket);
                        // The commands are created lazily on first read, so they may not exist yet
                        // and are skipped when null.
                        this.iCommandCreateEnhancementTicket?.RaiseCanExecuteChanged();
                        this.iCommandCreateProblemTicket?.RaiseCanExecuteChanged();
                    });
            
            this.iWatcherUpdates = aModel.AutoUpdate.UpdateAvailable.CreateWatcher(
                available =>
                {
                    var quality = aModel.AutoUpdate.CurrentApplicationQuality;
                    
                    // Tickets need an alpha or gold build with no pending update. For example, a
                    // gold build with an update available gives false.
                    var systemSupported = quality == EReleaseQuality.eAlpha || quality == EReleaseQuality.eGold;
                    this.iCanCreateTicket = !available && systemSupported;
                    this.RaisePropertyChanged(
                        () => this.CanCreateTicket);

                    this.iCommandCreateEnhancementTicket?.RaiseCanExecuteChanged();
                    this.iCommandCreateProblemTicket?.RaiseCanExecuteChanged();
                });

            aModel.AutoUpdate.CheckForUpdates(
                (info) =>
                    {
                    });
        }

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

            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.iWatcherFeedOverrides.Dispose();
            this.iWatcherUpdates.Dispose();
        }

        public bool CanCreateTicket
        {
            get
            {
                // Either source is enough: the override allows tickets even on an unsupported
                // build or with an update waiting.
                return this.iCanCreateTicket || this.allowTicketsFeedOverride;
            }
        }

        public ICommand CommandCreateEnhancementTicket
        {
            get
            {
                if (this.iCommandCreateEnhancementTicket == null)
                {
                    // Built once and cached, so the watchers notify this same instance when
                    // CanCreateTicket changes. The ticket type is passed to SubmitTicketViewModel
                    // as a navigation parameter.
                    this.iCommandCreateEnhancementTicket = new MvxCommand(() => this.ShowViewModel<SubmitTicketViewModel>(new { aTicketType = ETicketType.eEnhancement }), () => this.CanCreateTicket);
                }
                return this.iCommandCreateEnhancementTicket;
            }
        }

        public ICommand CommandCreateProblemTicket
        {
            get
            {
                if (this.iCommandCreateProblemTicket == null)
                {
                    this.iCommandCreateProblemTicket = new MvxCommand(() => this.ShowViewModel<SubmitTicketViewModel>(new { aTicketType = ETicketType.eProblem }), () => this.CanCreateTicket);
                }
                return this.iCommandCreateProblemTicket;
            }
        }
    }
}
