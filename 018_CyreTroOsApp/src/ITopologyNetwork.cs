using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The devices found on the network, and the watchable thread every topology layer, service and
    /// proxy above them runs on.
    /// </summary>
    public interface ITopologyNetwork : IWatchableThread, IDisposable
    {
        /// <summary>
        /// The devices that hold a service of proxy type T. Read and watched on the network thread.
        /// </summary>
        IWatchableUnordered<IDevice> Create<T>() where T : IProxy;

        ITagManager TagManager { get; }

        /// <summary>
        /// The cache of pin records that the pins services of all devices share.
        /// </summary>
        IIdCache<IPin> PinCache { get; }
    }
}
