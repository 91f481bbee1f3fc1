namespace CyreTro.Os.App
{
    /// <summary>
    /// Rooms that play a sender's audio through a fixed zone output rather than by joining it.
    /// </summary>
    public interface IStaticZoneReceiversCollection
    {
        /// <summary>
        /// Lists aRoom as a listener of the room whose group has aSenderDevice; false when no room
        /// has it.
        /// </summary>
        bool AddStaticZoneReceiver(IDevice aSenderDevice, IStandardRoom aRoom);
        void RemoveStaticZoneReceiver(IDevice aSenderDevice, IStandardRoom aRoom);
    }
}
