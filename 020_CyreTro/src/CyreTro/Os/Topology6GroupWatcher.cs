/*
 * Keeps one group's latest name and source list for a Topology6Room and asks the room to rebuild
 * its tree when either changes. Disposing it stops both watchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Holds a group's current name and sources for its room, and has the room rebuild its tree
    /// when either changes.
    /// </summary>
    internal class Topology6GroupWatcher : IDisposable
    {
        private readonly IDisposable iNameWatcher;
        private readonly IDisposable iSourcesWatcher;
        /// <summary>
        /// Until the end of the constructor this reads false, so values delivered while the
        /// watchers are being created only fill Name and Sources and do not trigger a rebuild.
        /// </summary>
        private readonly bool iInitialised;

        public Topology6GroupWatcher(Topology6Room aRoom, ITopology4Group aGroup)
        {
            Action changed = () =>
            {
                if (iInitialised)
                {
                    aRoom.CreateTree();
                }
            };
            iNameWatcher = aGroup.Name.CreateWatcher(name =>
            {
                Name = name;
                changed();
            });
            iSourcesWatcher = aGroup.Sources.CreateWatcher(sources =>
            {
                // The source values are unwrapped and copied at once, so Sources keeps a fixed
                // snapshot of this update.
                Sources = sources.Select(s => s.Value).ToArray();
                changed();
            });
            iInitialised = true;
        }

        public string Name { get; private set; }
        public IEnumerable<ITopology4Source> Sources { get; private set; }

        public void Dispose()
        {
            iNameWatcher.Dispose();
            iSourcesWatcher.Dispose();
        }
    }
}
