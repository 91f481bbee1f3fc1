/*
 * Describes a room's sender: its device and topology sender, kept only when the sender is enabled
 * and has a device, plus an ordered list of listening rooms. SetListeners is how that list
 * changes; it compares the new set with the current one, so rooms present in both keep their
 * entries. A zone volume controller can be built over this sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room's sender as the topology reports it. Listeners can join while the sender is enabled;
    /// the house sets who listens.
    /// </summary>
    internal class ZoneSender : IZoneSender, IDisposable
    {
        private readonly WatchableOrdered<IStandardRoom> iListeners;
        private readonly Watchable<bool> iHasListeners;
        private readonly Watchable<bool> iCanAddListeners;

        public ZoneSender(StandardRoom aRoom, ITopologySender aSender)
        {
            Room = aRoom;
            // Example: a sender that is present but disabled gives null Device and Sender and
            // CanAddListeners false, and a null aSender gives the same result.
            bool enabled = aSender != null && aSender.Enabled && aSender.Device != null;
            Device = enabled ? aSender.Device : null;
            Sender = enabled ? aSender : null;
            iListeners = new WatchableOrdered<IStandardRoom>(aRoom.Network);
            iHasListeners = new Watchable<bool>(aRoom.Network, "HasListeners", false);
            iCanAddListeners = new Watchable<bool>(aRoom.Network, "CanAddListeners", enabled);
        }

        public IStandardRoom Room { get; }
        public IDevice Device { get; }
        public ITopologySender Sender { get; }
        public IWatchableOrdered<IStandardRoom> Listeners => iListeners;
        public IWatchable<bool> HasListeners => iHasListeners;
        public IWatchable<bool> CanAddListeners => iCanAddListeners;

        public IVolumeController CreateVolumeController() => new ZoneVolumeController(this);

        /// <summary>
        /// Removes the listeners that left and adds the new ones, in aListeners' order.
        /// </summary>
        internal void SetListeners(IList<IStandardRoom> aListeners)
        {
            // ToArray copies each difference before the list is changed, so the loops do not
            // enumerate values they are modifying.
            foreach (IStandardRoom room in iListeners.Values.Except(aListeners).ToArray())
            {
                iListeners.Remove(room);
            }
            foreach (IStandardRoom room in aListeners.Except(iListeners.Values).ToArray())
            {
                // New rooms are appended at the current count, while rooms that stay keep their
                // old places. For example, current [A,B] with new [C,B] removes A to leave [B],
                // then adds C at index 1 to give [B,C].
                iListeners.Add(room, (uint)iListeners.Values.Count());
            }
            // Follows the new list's count, so an empty list turns HasListeners false.
            iHasListeners.Update(aListeners.Count > 0);
        }

        public void Dispose()
        {
            iListeners.Dispose();
            iHasListeners.Dispose();
            iCanAddListeners.Dispose();
        }
    }
}
