// Stand-in for ohAutoUpdate.Interfaces.IAutoUpdate of the maker's auto-update library.
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Xen;

namespace ohAutoUpdate.Interfaces
{
    /// <summary>Checks the update feed for a newer release, downloads it and applies it.</summary>
    public interface IAutoUpdate
    {
        /// <summary>The lowest release quality to offer (ePublic: public releases only).</summary>
        EReleaseQuality DesiredQuality { get; set; }

        /// <summary>Percent done of the download in progress.</summary>
        uint UpdateProgress { get; }

        event EventHandler<AutoUpdateEventArgs> EventUpdateAvailabilityChanged;
        event EventHandler EventUpdateProgress;
        event EventHandler EventUpdateFailed;

        /// <summary>Sets the address of the update feed.</summary>
        void SetUri(string aFeedUri);

        /// <summary>The newest release in the feed above the running version, or null.</summary>
        AutoUpdateInfo CheckForUpdate();

        Task DownloadUpdate(AutoUpdateInfo aInfo);

        bool ApplyUpdate(AutoUpdateInfo aInfo, CancellationToken aCancellationToken);
    }
}
