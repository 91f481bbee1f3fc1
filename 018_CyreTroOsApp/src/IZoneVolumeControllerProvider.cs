namespace CyreTro.Os.App
{
    /// <summary>
    /// The volume controllers of a room's multiroom group, the master one first.
    /// </summary>
    public interface IZoneVolumeControllerProvider
    {
        IWatchable<IVolumeController> MasterVolumeController { get; }
        IWatchableOrdered<IVolumeController> VolumeControllers { get; }
        IVolumeController VolumeControllerForRoom(string aRoomId);
    }
}
