/*
 * Public view of an updatable product: main or fallback mode, watchable update support, check
 * status and update information, and an asynchronous update returning its status.
 */
using System.Threading.Tasks;
using lorbeTor.Topology.Updates;
using teldaBex.Common;
using teldaBex.DeviceUpdates.Components;
using teldaBex.DeviceUpdates.Model;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    public interface IUpdatableDevice : IProduct
    {
        bool IsInMain { get; }

        bool IsInFallback { get; }

        IWatchable<bool> SupportsUpdating { get; }

        IWatchable<EUpdateCheckStatus> UpdateCheckStatus { get; }

        IWatchable<IUpdateInformation> UpdateInformation { get; }

        Task<EUpdateStatus> UpdateDevice();
    }
}
