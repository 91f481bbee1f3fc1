using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os
{
    /// <summary>
    /// A device's list of entries and the id of the one playing, published as a new snapshot at
    /// each change. Used on the network thread.
    /// </summary>
    public class MediaPresetList : IDisposable
    {
        private readonly MediaSupervisor<IMediaPreset> iSupervisor;
        private MediaPresetTrack[] iEntries = new MediaPresetTrack[0];
        private uint iPlayingId;

        public MediaPresetList(IWatchableThread aThread)
        {
            iSupervisor = new MediaSupervisor<IMediaPreset>(aThread, new MediaPresetsSnapshot(iEntries));
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iSupervisor.Snapshot;

        public IReadOnlyList<MediaPresetTrack> Entries => iEntries;

        public void Update(IEnumerable<MediaPresetTrack> aEntries)
        {
            iEntries = aEntries.ToArray();
            Publish();
        }

        public void Update(uint aPlayingId)
        {
            iPlayingId = aPlayingId;
            Publish();
        }

        /// <summary>
        /// The entries of a device's ReadList answer, a JSON array of objects with Id, Uri and
        /// Metadata (a serialized media datum), in the order given.
        /// </summary>
        public static IEnumerable<MediaPresetTrack> Parse(string aJson, ITagManager aTagManager, Func<MediaPresetTrack, Task> aPlay)
        {
            return JArray.Parse(aJson).Select((e, i) => new MediaPresetTrack((uint)i, (uint)e["Id"], (string)e["Uri"],
                aTagManager.DeserializeDatum((string)e["Metadata"]), false, aPlay)).ToArray();
        }

        private void Publish()
        {
            iSupervisor.Update(new MediaPresetsSnapshot(iEntries.Select(e => e.At(e.Index, e.TrackId == iPlayingId))));
        }

        public void Dispose()
        {
            iSupervisor.Dispose();
        }
    }
}
