// Stand-in for ohAutoUpdate.AutoUpdateInfo of the maker's auto-update library, which no registry serves.
using System;
using CyreTro.Xen;

namespace ohAutoUpdate
{
    /// <summary>One release of the application, as the update feed lists it.</summary>
    public class AutoUpdateInfo
    {
        public AutoUpdateInfo(string aName, string aVersion, Uri aHistoryUri, Uri aUri, EReleaseQuality aQuality, bool aIsCompatibilityFamilyUpgrade, string[] aReleaseNotes)
        {
            Name = aName;
            Version = aVersion;
            HistoryUri = aHistoryUri;
            Uri = aUri;
            Quality = aQuality;
            IsCompatibilityFamilyUpgrade = aIsCompatibilityFamilyUpgrade;
            ReleaseNotes = aReleaseNotes;
        }

        public string Name { get; }
        public string Version { get; }
        /// <summary>The page with the release history.</summary>
        public Uri HistoryUri { get; }
        /// <summary>Where the installer is downloaded from.</summary>
        public Uri Uri { get; }
        public EReleaseQuality Quality { get; }
        public bool IsCompatibilityFamilyUpgrade { get; }
        public string[] ReleaseNotes { get; }
    }
}
