/*
 * Keeps two structures in step. iIds maps each slot to the id of the pin in it, and iPins maps ids
 * to pins, so every held pin sits in exactly one slot. Public commands run their work through
 * Start, while Execute calls Put and Clear directly. Every edit ends in Changed, which refreshes
 * the cache's valid ids, the sparse count and both supervisors' snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Pins service with DeviceMax device slots and no account slots. Setting a slot puts
    /// a new pin there, with ids from 1 up, never reused; deleting takes a pin away by id, and
    /// swapping exchanges two slots. Invoking a pin puts its uri, titled after the pin, in place of
    /// the device's playlist and plays it with the pin's shuffle. A slot out of range fails with
    /// ArgumentOutOfRangeException, an id not held with ArgumentException. Words: set &lt;index&gt;
    /// &lt;mode&gt; &lt;type&gt; &lt;uri&gt; &lt;title words&gt;, clear &lt;index&gt;.
    /// </summary>
    public class ServicePinsMock : ServicePins
    {
        private readonly ServicePlaylist iPlaylist;
        /// <summary>
        /// Maps slot position to pin id. 0 marks an empty slot and is never a real id, since ids
        /// start at 1.
        /// </summary>
        private readonly uint[] iIds;
        private readonly Dictionary<uint, IPin> iPins = new Dictionary<uint, IPin>();
        /// <summary>
        /// Loads pins by id for the snapshots; SetValid tells it which ids are current.
        /// </summary>
        private readonly IIdCacheSession<IPin> iCache;
        /// <summary>
        /// Only ever incremented, so a deleted pin's id is never handed out again.
        /// </summary>
        private uint iNextId = 1;

        public ServicePinsMock(IInjectorDevice aDevice, uint aDeviceMax, IEnumerable<string> aModes, ServicePlaylist aPlaylist, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iPlaylist = aPlaylist;
            iIds = new uint[aDeviceMax];
            DeviceMax = aDeviceMax;
            AddSupportedModes(aModes);
            // Read on the network thread, as the snapshots are.
            iCache = new IdCache<IPin>(aDeviceMax).CreateSession(aDevice.Udn, ids =>
                Task.FromResult<IEnumerable<IIdCacheEntry<IPin>>>(ids.Where(iPins.ContainsKey).Select(id => new IdCacheEntryPin(iPins[id])).ToList()));
            // The full supervisor's snapshots include empty slots; the sparse one's leave them
            // out.
            mediaSupervisor = new MediaSupervisor<IMediaPreset>(aDevice.Network, Snapshot(true));
            mediaSupervisorSparse = new MediaSupervisor<IMediaPreset>(aDevice.Network, Snapshot(false));
        }

        public override Task InvokeId(uint aId) => Start(() => Play(Find(aId)));
        /// <summary>
        /// Slot rejects an index past the last slot. An empty slot holds 0, which Find rejects with
        /// ArgumentException.
        /// </summary>
        public override Task InvokeIndex(uint aIndex) => Start(() => Play(Find(iIds[Slot(aIndex)])));

        public override Task Set(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri)
        {
            return Start(() => Put(aIndex, aMode, aType, aUri, aTitle, aDescription, aShuffle, aArtworkUri));
        }

        /// <summary>
        /// Find throws before any change when the id is not held. Every held pin is in some slot,
        /// so IndexOf finds it.
        /// </summary>
        public override Task Delete(uint aId) => Start(() => Clear((uint)Array.IndexOf(iIds, Find(aId).Id)));

        public override Task Swap(uint aIndex1, uint aId1, uint aIndex2, uint aId2)
        {
            return Start(() =>
            {
                // Both indices pass Slot before either store, so an out-of-range index leaves the
                // slots unchanged. Swapping a slot with itself changes nothing but still
                // publishes.
                uint id = iIds[Slot(aIndex1)];
                iIds[aIndex1] = iIds[Slot(aIndex2)];
                iIds[aIndex2] = id;
                Changed();
            });
        }

        /// <summary>
        /// Each snapshot gets its own copy of iIds, so later edits do not alter a snapshot already
        /// published.
        /// </summary>
        private PinsSnapshot Snapshot(bool aIncludeEmpty) => new PinsSnapshot(this, Device.Network, iCache, iIds.ToList(), this, aIncludeEmpty, AddTask);

        private uint Slot(uint aIndex)
        {
            if (aIndex >= iIds.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(aIndex), aIndex, "no pin slot");
            }
            // Valid slots run from 0 to DeviceMax - 1; with DeviceMax 6, index 6 throws.
            return aIndex;
        }

        private IPin Find(uint aId)
        {
            IPin pin;
            if (!iPins.TryGetValue(aId, out pin))
            {
                throw new ArgumentException("no pin " + aId);
            }
            return pin;
        }

        private void Play(IPin aPin)
        {
            var metadata = new MediaMetadata();
            metadata.Add(Device.Network.TagManager.Audio.Title, aPin.Title);
            // Replaces the playlist rather than adding to it. It clears it, inserts the pin's
            // absolute uri with title-only metadata, applies the pin's shuffle and starts play.
            iPlaylist.DeleteAll();
            iPlaylist.InsertEnd(aPin.Uri.AbsoluteUri, metadata);
            iPlaylist.SetShuffle(aPin.Shuffle);
            iPlaylist.Play();
        }

        private void Put(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri)
        {
            // Clearing first checks the slot and drops any pin already there, removing the old id
            // from iPins.
            Clear(aIndex);
            // Arguments are evaluated in order. If aUri or aArtworkUri is not a valid absolute
            // uri, the Uri constructor throws after the slot was cleared and an id was used, so
            // the slot stays empty.
            var pin = new Pin(iNextId++, aMode, aType, new Uri(aUri), aTitle, aDescription, aShuffle,
                string.IsNullOrEmpty(aArtworkUri) ? null : new Uri(aArtworkUri), DateTime.Now, DateTime.Now, 0);
            iPins[pin.Id] = pin;
            iIds[aIndex] = pin.Id;
            Changed();
        }

        private void Clear(uint aIndex)
        {
            iPins.Remove(iIds[Slot(aIndex)]);
            iIds[aIndex] = 0;
            Changed();
        }

        private void Changed()
        {
            // Only nonzero ids are marked valid, so empty slots never reach the cache loader.
            iCache.SetValid(iIds.Where(id => id != 0).ToList());
            UpdateSparseCount(iIds);
            mediaSupervisor.Update(Snapshot(true));
            mediaSupervisorSparse.Update(Snapshot(false));
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "set":
                    // "set 2 <mode> <type> <uri> Morning Mix" puts a pin titled "Morning Mix" in
                    // slot 2, with no description, shuffle off and no artwork. uint.Parse throws
                    // on a non-number.
                    Put(uint.Parse(words[1]), words[2], words[3], words[4], string.Join(" ", words.Skip(5)), string.Empty, false, null);
                    break;
                case "clear":
                    // Clearing an empty slot removes nothing but still publishes new snapshots.
                    Clear(uint.Parse(words[1]));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The base is disposed first, then both supervisors, then the cache session.
            mediaSupervisor.Dispose();
            mediaSupervisorSparse.Dispose();
            iCache.Dispose();
        }
    }
}
