namespace CyreTro.Os.App
{
    /// <summary>
    /// A source of a room: one source of one of its groups.
    /// </summary>
    public interface ITopologySource : IInfoChannel
    {
        /// <summary>
        /// Index of the source in its group's source list.
        /// </summary>
        uint Index { get; }
        string SystemName { get; }
        bool Visible { get; }
        /// <summary>
        /// The group whose source this is, and its device.
        /// </summary>
        ITopologyGroup Group { get; }
        IDevice Device { get; }

        /// <summary>
        /// Makes this the current source of its group, and of each group up the room's tree that
        /// the group plays through.
        /// </summary>
        void Select();
    }
}
