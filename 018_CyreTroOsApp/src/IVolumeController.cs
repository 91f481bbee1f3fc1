using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Volume and mute of one room, or of a sender and its listeners together. HasVolume is false while there is no volume to control.
    /// </summary>
    public interface IVolumeController : IDisposable
    {
        string Id { get; }
        string Name { get; }
        IWatchable<bool> HasVolume { get; }
        /// <summary>
        /// Whether this volume takes part in a zone's volume: a room while it has volume.
        /// </summary>
        IWatchable<bool> CanParticipateInZoneVolume { get; }
        IWatchable<bool> Mute { get; }
        IWatchable<uint> Volume { get; }
        IWatchable<uint> VolumeLimit { get; }

        void SetMute(bool aValue);
        void VolumeInc();
        void VolumeDec();
    }
}
