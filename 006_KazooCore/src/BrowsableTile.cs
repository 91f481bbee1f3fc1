/*
 * Extends the base tile with watchable browsing state: selection, enabled flag, busy state, logout
 * availability and the current search profile, each published through a Watchable created on the
 * tile's thread. Callers read this state through the read-only IWatchable properties. Only
 * SetSelected is public, so the other values change only through the protected setters that
 * subclasses call. Each setter except SetProfile writes a log line with the tile Id before
 * updating its watchable. Disposal runs the base tile's cleanup first and then releases these six
 * watchables.
 */
using meldaTo;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public abstract class BrowsableTile : Tile, IBrowsableTile
    {
        #region Protected data
        /// <summary>
        /// Protected, so subclasses can also update the busy state directly, which skips the log
        /// line that SetBusyState writes.
        /// </summary>
        protected readonly Watchable<EBusyState> iWatchableBusyState;
        #endregion

        #region Private data
        private readonly Watchable<bool> iWatchableEnabled;
        private readonly Watchable<bool> iWatchableSelected;
        private readonly Watchable<bool> iWatchableHasLogout;
        private readonly Watchable<bool> iWatchableLogoutEnabled;
        private readonly Watchable<ISearchProfile> iWatchableSearchProfile;
        #endregion


        /// <summary>
        /// Kept apart from the base class's own flag; it stops these six watchables from being
        /// disposed a second time when Dispose is called again.
        /// </summary>
        private bool disposed;
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    this.iWatchableSelected.Dispose();
                    this.iWatchableEnabled.Dispose();
                    this.iWatchableBusyState.Dispose();
                    this.iWatchableLogoutEnabled.Dispose();
                    this.iWatchableHasLogout.Dispose();
                    this.iWatchableSearchProfile.Dispose();
                }
            }
        }

        protected BrowsableTile(
            IWatchableThread aThread, 
            string aId,
            string aSettingsId, 
            string aTitle, 
            string aSubTitle,
            ETileType aType,
            ILog aLog)
            : base(aThread, aId, aSettingsId, aTitle, aSubTitle, aType, aLog)
        {
            this.iWatchableSelected = new Watchable<bool>(aThread, "selected", false);
            this.iWatchableEnabled = new Watchable<bool>(aThread, "enabled", false);
            // A new tile starts not selected, disabled, in the Loading state, with no logout and
            // an UnavailableSearchProfile, until a subclass reports otherwise.
            this.iWatchableBusyState = new Watchable<EBusyState>(aThread, "busystate", EBusyState.Loading);
            this.iWatchableLogoutEnabled = new Watchable<bool>(aThread, "logoutenabled", false);
            this.iWatchableHasLogout = new Watchable<bool>(aThread, "haslogout", false);
            this.iWatchableSearchProfile = new Watchable<ISearchProfile>(aThread, "searchprofile", new UnavailableSearchProfile(aThread));
        }

        public IWatchable<bool> Selected { get { return iWatchableSelected; } }
        public IWatchable<EBusyState> BusyState { get { return iWatchableBusyState; } }
        public IWatchable<bool> Enabled { get { return iWatchableEnabled; } }
        public IWatchable<bool> LogoutEnabled { get { return iWatchableLogoutEnabled; } }
        public IWatchable<bool> HasLogout { get { return iWatchableHasLogout; } }
        public IWatchable<ISearchProfile> SearchProfile { get { return iWatchableSearchProfile; } }

        public void SetSelected(bool aValue)
        {
            iLog.Write("{0} Tile Selected={1}", Id, aValue);
            this.iWatchableSelected.Update(aValue);
        }

        protected void SetBusyState(EBusyState aValue)
        {
            iLog.Write("{0} Tile BusyState={1}", Id, aValue);
            this.iWatchableBusyState.Update(aValue);
        }

        protected void SetEnabled(bool aValue)
        {
            iLog.Write("{0} Tile Enabled={1}", Id, aValue);
            this.iWatchableEnabled.Update(aValue);
        }

        protected void SetLogoutEnabled(bool aValue)
        {
            iLog.Write("{0} Tile LogoutEnabled={1}", Id, aValue);
            this.iWatchableLogoutEnabled.Update(aValue);
        }

        protected void SetHasLogout(bool aValue)
        {
            iLog.Write("{0} Tile HasLogout={1}", Id, aValue);
            this.iWatchableHasLogout.Update(aValue);
        }

        protected void SetProfile(ISearchProfile aValue)
        {
            this.iWatchableSearchProfile.Update(aValue);
        }

        /// <summary>
        /// Does nothing here; a subclass must override it for logout to have any effect.
        /// </summary>
        public virtual void Logout() { }
    }
}
