namespace CyreTro.Os.App
{
    /// <summary>
    /// A room's sender, with the rooms listening to it.
    /// </summary>
    public interface IZoneSender
    {
        IStandardRoom Room { get; }
        /// <summary>
        /// The device whose Sender service it is; null when the room sends nothing.
        /// </summary>
        IDevice Device { get; }
        /// <summary>
        /// The topology's sender, or null while the room has no enabled sender.
        /// </summary>
        ITopologySender Sender { get; }
        IWatchableOrdered<IStandardRoom> Listeners { get; }
        IWatchable<bool> HasListeners { get; }
        IWatchable<bool> CanAddListeners { get; }

        IVolumeController CreateVolumeController();
    }
}
