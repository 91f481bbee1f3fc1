/*
 * Disposable watcher publishing the update check status and the update information found.
 */
using System;
using teldaBex.DeviceUpdates.Model;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    public interface IUpdateInformationWatcher : IDisposable
    {
        IWatchable<EUpdateCheckStatus> UpdateCheckStatus { get; }
        IWatchable<IUpdateInformation> UpdateInformation { get; }
    }
}
