/*
 * Splits a room's external sources into a visible list and a hidden list. IsSource and OnSources
 * are the overrides this class supplies to its base: the first keeps only external sources, and
 * the second divides those sources by Visible.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches a room's external sources (inputs): enabled while it has one. Configured lists the
    /// visible ones, Unconfigured the hidden ones.
    /// </summary>
    public class StandardRoomWatcherExternal : StandardRoomWatcher
    {
        private readonly Watchable<IEnumerable<ITopologySource>> iConfigured;
        private readonly Watchable<IEnumerable<ITopologySource>> iUnconfigured;

        public StandardRoomWatcherExternal(IStandardRoom aRoom, meldaTo.ILog aLog)
            : base(aRoom, aLog)
        {
            iConfigured = new Watchable<IEnumerable<ITopologySource>>(aRoom.Network, "Configured", Enumerable.Empty<ITopologySource>());
            iUnconfigured = new Watchable<IEnumerable<ITopologySource>>(aRoom.Network, "Unconfigured", Enumerable.Empty<ITopologySource>());
            // Start is called only after both watchables exist, because OnSources writes to them.
            Start();
        }

        public IWatchable<IEnumerable<ITopologySource>> Configured => iConfigured;
        public IWatchable<IEnumerable<ITopologySource>> Unconfigured => iUnconfigured;

        protected override bool IsSource(ITopologySource aSource) => aSource.IsExternal();

        protected override void OnSources(IEnumerable<ITopologySource> aSources)
        {
            // ToArray freezes each list, so the published value does not run the filter again when
            // it is read later.
            iConfigured.Update(aSources.Where(s => s.Visible).ToArray());
            iUnconfigured.Update(aSources.Where(s => !s.Visible).ToArray());
        }

        public override void Dispose()
        {
            // The base is disposed first, so no source update reaches OnSources after the lists
            // are gone.
            base.Dispose();
            iConfigured.Dispose();
            iUnconfigured.Dispose();
        }
    }
}
