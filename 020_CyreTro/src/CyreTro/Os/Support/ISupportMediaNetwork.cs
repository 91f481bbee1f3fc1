using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's UPnP network stack: the subnets it can run discovery on.
    /// </summary>
    public interface ISupportMediaNetwork
    {
        /// <summary>
        /// The subnets of this machine's adapters; selecting one moves discovery onto it.
        /// </summary>
        IWatchable<IEnumerable<ISubnet>> Subnets { get; }
    }
}
