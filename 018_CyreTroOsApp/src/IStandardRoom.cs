using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room of the house: its groups, sources and standby, the controllers that play it, and its place in a multiroom group.
    /// </summary>
    public interface IStandardRoom
    {
        string Id { get; }
        string Name { get; }
        ITopologyNetwork Network { get; }
        IWatchable<EStandby> Standby { get; }
        IWatchable<IEnumerable<ITopologySource>> Sources { get; }
        IWatchable<IEnumerable<ITopologyGroup>> Groups { get; }
        /// <summary>
        /// The source the room plays now, null when it has none.
        /// </summary>
        IWatchable<ITopologySource> Source { get; }
        /// <summary>
        /// The sender of the room's audio.
        /// </summary>
        IWatchable<IZoneSender> ZoneSender { get; }
        /// <summary>
        /// The room as a listener of another room's sender.
        /// </summary>
        IWatchable<IZoneReceiver> ZoneReceiver { get; }

        void SetStandby(bool aValue);
        /// <summary>
        /// aLeft is called once when the room leaves the house, unless Unjoin takes it back first.
        /// </summary>
        void Join(Action aLeft);
        void Unjoin(Action aLeft);

        IStandardRoomController CreateController();
        IStandardRoomInfo CreateInfoController();
        IStandardRoomTime CreateTimeController();
        IVolumeController CreateVolumeController();

        /// <summary>
        /// Plays a radio station's stream on the room's radio source.
        /// </summary>
        void Play(string aUri, IMediaMetadata aMetadata);
        void PlayMix(string aUri);
        /// <summary>
        /// Makes this room listen to aSender's room.
        /// </summary>
        void GroupWith(IStandardRoom aSender);
        void UnGroup();
        /// <summary>
        /// Sets the account whose presets the room's radio lists.
        /// </summary>
        Task SetRadioPresetAccount(string aAccount);
    }
}
