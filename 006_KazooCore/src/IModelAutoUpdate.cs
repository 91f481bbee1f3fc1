/*
 * Application self-update contract. It reports the current release quality and a watchable beta
 * opt-in setting. Callers check for updates through a callback, read availability and details, and
 * then apply an update with progress and completion callbacks.
 */
using ohAutoUpdate;
using CyreTro.Os.App;
using CyreTro.Xen;
using ohAutoUpdate.Interfaces;
using System;

namespace Kazoo.Core
{
    public interface IModelAutoUpdate
    {
        EReleaseQuality CurrentApplicationQuality { get; }

        IWatchableSetting<bool> BetaUpdates { get; }

        void CheckForUpdates(Action<AutoUpdateInfo> aCallback);

        IWatchable<bool> UpdateAvailable { get; }
        AutoUpdateInfo AvailableUpdateDetails { get; }

        bool CanApplyUpdate(AutoUpdateInfo aUpdateInfo);

        void ApplyUpdate(AutoUpdateInfo aUpdateInfo, Action<uint> aProgress, Action<bool> aCallback);
    }
}
