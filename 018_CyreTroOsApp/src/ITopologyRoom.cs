using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room: the groups whose products stand in it, arranged as a tree, with the room's sources
    /// and standby.
    /// </summary>
    public interface ITopologyRoom
    {
        string Id { get; }
        string Name { get; }
        IWatchable<EStandby> Standby { get; }
        IWatchable<IEnumerable<ITopologyRoot>> Roots { get; }
        IWatchable<IEnumerable<ITopologySource>> Sources { get; }
        IWatchable<IEnumerable<ITopologyRegistration>> Registrations { get; }
        IWatchable<IEnumerable<ITopologyGroup>> Groups { get; }
        void SetStandby(bool aValue);
    }
}
