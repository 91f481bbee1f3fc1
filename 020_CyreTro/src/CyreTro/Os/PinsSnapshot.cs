/*
 * Presents a pin id array as a pageable snapshot of presets, either full (zero ids kept as slots)
 * or sparse (zero ids dropped). Read collects the non-zero ids in the requested window and asks
 * the cache session for their entries. It passes that task to enqueueTaskAction, then delivers
 * results on the network scheduler. If the fetch fails, it logs the error and delivers an empty
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    internal class PinsSnapshot : IMediaClientSnapshot<IMediaPreset>
    {
        private readonly ILog log;
        private readonly ITopologyNetwork network;
        private readonly IIdCacheSession<IPin> cacheSession;
        private readonly IList<uint> idArray;
        private readonly ServicePins pins;
        /// <summary>
        /// True counts zero ids as slots, so the window index and Total cover the whole array;
        /// false counts only non-zero ids.
        /// </summary>
        private readonly bool includeEmptyPins;
        private readonly Action<Task> enqueueTaskAction;

        public PinsSnapshot(ILog log, ITopologyNetwork network, IIdCacheSession<IPin> cacheSession, IList<uint> idArray, ServicePins pins, bool includeEmptyPins, Action<Task> enqueueTaskAction)
        {
            this.log = log;
            this.network = network;
            this.cacheSession = cacheSession;
            this.idArray = idArray;
            this.pins = pins;
            this.includeEmptyPins = includeEmptyPins;
            this.enqueueTaskAction = enqueueTaskAction;
        }

        public uint Total
        {
            get
            {
                if (includeEmptyPins)
                {
                    return (uint)idArray.Count();
                }

                return (uint)idArray.Where(v => v != 0).Count();
            }
        }

        public IEnumerable<uint> Alpha
        {
            get
            {
                return null;
            }
        }

        public void Read(CancellationToken cancellationToken, uint index, uint count, Action<IEnumerable<IMediaPreset>> callback)
        {
            // The window must lie inside Total, which already reflects includeEmptyPins.
            Do.Assert(index + count <= Total);
            var ids = new List<uint>();
            for (var i = index; i < index + count; i++)
            {
                if (includeEmptyPins)
                {
                    var id = idArray.ElementAt((int)i);
                    // Zero ids take a slot but are not fetched.
                    if (id != 0)
                    {
                        ids.Add(id);
                    }
                }
                else
                {
                    // In sparse mode i indexes the non-zero ids only: for [5,0,7], i = 1 picks 7.
                    ids.Add(idArray.Where(v => v != 0).ElementAt((int)i));
                }
            }

            enqueueTaskAction(cacheSession.Entries(ids).ContinueWith(t =>
            {
                IEnumerable<IIdCacheEntry<IPin>> entries = new List<IIdCacheEntry<IPin>>();
                try
                {
                    entries = t.Result;
                }
                catch (Exception e)
                {
                    LogExtensions.Write(log.With(nameof(PinsSnapshot), "Read"), "Failed to read snapshot. Returning empty fragment.", e);
                    network.Schedule(() =>
                    {
                        callback(new IMediaPreset[] { });
                    });
                    return;
                }

                network.Schedule(() =>
                {
                    // A cancelled read never invokes the callback.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (entries == null)
                        {
                            callback(null);
                        }
                        else
                        {
                            // Builds the list over the whole array and then applies Skip/Take, so
                            // positions match the ones used to pick ids. Ids with no cache entry,
                            // including zero slots, become null.
                            var results = idArray.Where(v => includeEmptyPins || v != 0).Select(v =>
                            {
                                var match = entries.Where(e => e.Entry.Id == v).FirstOrDefault();
                                if (match != null)
                                {
                                    // The position is 1-based within the full array even in sparse
                                    // mode: for [5,0,7], id 7 gets 3. IndexOf gives duplicate ids
                                    // the first position.
                                    return new MediaPresetPin(network, (uint)idArray.IndexOf(match.Entry.Id) + 1, match.Entry, pins);
                                }
                                return null;
                            }).Skip((int)index).Take((int)count).ToList();

                            callback(results);
                        }
                    }
                });
            }));
        }
    }
}
