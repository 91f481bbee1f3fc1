namespace CyreTro.Os.App
{
    /// <summary>
    /// The volume controllers of a room's multiroom group.
    /// </summary>
    public interface IZoneVolumeControllerProvider
    {
    }
}
