using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room for the first of its sources of one kind. Source and Name follow that
    /// source; Enabled is true while the room has it and, for watchers that open a service on its
    /// device, once the service is open. Used on the network thread.
    /// </summary>
    public abstract class StandardRoomWatcher : IDisposable
    {
        protected readonly IStandardRoom iRoom;
        protected readonly meldaTo.ILog iLog;
        private readonly Watchable<bool> iEnabled;
        private readonly Watchable<ITopologySource> iSource;
        private readonly Watchable<string> iName;
        private IDisposable iSourcesWatcher;
        private bool iOpen;

        protected StandardRoomWatcher(IStandardRoom aRoom, meldaTo.ILog aLog)
        {
            iRoom = aRoom;
            iLog = aLog;
            iEnabled = new Watchable<bool>(aRoom.Network, "Enabled", false);
            iSource = new Watchable<ITopologySource>(aRoom.Network, "Source", null);
            iName = new Watchable<string>(aRoom.Network, "Name", string.Empty);
        }

        public IWatchable<bool> Enabled => iEnabled;
        public IWatchable<ITopologySource> Source => iSource;
        public IWatchable<string> Name => iName;

        /// <summary>
        /// Starts watching; each watcher calls it at the end of its constructor.
        /// </summary>
        protected void Start()
        {
            iSourcesWatcher = iRoom.Sources.CreateWatcher(Update);
        }

        protected abstract bool IsSource(ITopologySource aSource);

        /// <summary>
        /// Opens what the watcher needs on the source; by default it is enabled at once.
        /// </summary>
        protected virtual void OnOpen(ITopologySource aSource)
        {
            SetEnabled(true);
        }

        protected virtual void OnClose()
        {
        }

        /// <summary>
        /// Called on every change of the room's sources, with the sources of the kind watched.
        /// </summary>
        protected virtual void OnSources(IEnumerable<ITopologySource> aSources)
        {
        }

        protected void SetEnabled(bool aValue) => iEnabled.Update(aValue);

        private void Update(IEnumerable<ITopologySource> aSources)
        {
            ITopologySource[] sources = aSources.Where(IsSource).ToArray();
            ITopologySource source = sources.FirstOrDefault();
            ITopologySource current = iSource.Value;
            bool same = source != null && current != null && source.Device == current.Device && source.Index == current.Index;
            if (!same)
            {
                Close();
                iSource.Update(source);
                if (source != null)
                {
                    iOpen = true;
                    OnOpen(source);
                }
            }
            else
            {
                iSource.Update(source);
            }
            iName.Update(source?.Name ?? string.Empty);
            OnSources(sources);
        }

        private void Close()
        {
            if (iOpen)
            {
                iOpen = false;
                SetEnabled(false);
                OnClose();
            }
        }

        public virtual void Dispose()
        {
            iSourcesWatcher?.Dispose();
            Close();
            iEnabled.Dispose();
            iSource.Dispose();
            iName.Dispose();
        }
    }
}
