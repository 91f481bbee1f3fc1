/*
 * Adds the update proxy and a timed asynchronous boot into the other mode.
 */
using System;
using System.Threading.Tasks;
using lorbeTor.Topology.Updates;
using teldaBex.Common;

namespace teldaBex.DeviceUpdates
{
    internal interface IInternalUpdatableDevice : IUpdatableDevice, IProduct
    {
        IProxyUpdate ProxyUpdate { get; }

        Task<bool> BootIntoOtherMode(TimeSpan waitTimeout);
    }
}
