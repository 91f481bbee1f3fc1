/*
 * Declares the app's settings contract and the enums for auto-lock and browse view choices. Almost
 * every setting is a read/write property; InstallId and Room are read-only. Subscribe takes an
 * expression naming a property and an action that receives values of that property's type, and
 * returns an IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Core.Common.Notifications;
using Peldevio;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// Never is the first member, value 0, so it is the default of an unset EAutoLock.
    /// </summary>
    public enum EAutoLock
    {
        Never,
        Always,
        WhileCharging
    }

    /// <summary>
    /// Auto has value 0 and is the default of an unset EBrowseView.
    /// </summary>
    public enum EBrowseView
    {
        Auto,
        List,
        Grid,
    }

    public interface IAppSettings
    {
        string InstallId { get; }

        DateTime NextRegistrationContactDate { get; set; }

        string Room { get; }

        bool VerboseLogging { get; set; }

        string TidalUsername { get; set; }

        string TidalPassword { get; set; }

        bool TidalDefaultCredentials { get; set; }

        string QobuzUsername { get; set; }

        string QobuzPassword { get; set; }

        bool QobuzDefaultCredentials { get; set; }

        string LorvoNorUsername { get; set; }

        string LorvoNorPassword { get; set; }

        bool LorvoNorDefaultCredentials { get; set; }

        string TuneInUsername { get; set; }

        string TuneInPassword { get; set; }

        bool TuneInDefaultCredentials { get; set; }

        string DeezerUsername { get; set; }

        string DeezerPassword { get; set; }

        bool DeezerDefaultCredentials { get; set; }

        string UserForename { get; set; }

        string UserSurname { get; set; }

        string Email { get; set; }

        DateTime LastCrash { get; set; }

        bool BetaUpdates { get; set; }

        string SelectedTile { get; set; }

        SelectedMediaServerSetting SelectedMediaServer { get; set; }

        /// <summary>
        /// Unlike SelectedMediaServer, this is a mutable list of server settings.
        /// </summary>
        List<MediaServerSetting> SelectedMediaServers { get; set; }

        IDisposable Subscribe<T>(Expression<Func<T>> aProperty, Action<T> aValue);

        uint Subnet { get; set; }

        bool ShownSpotifyHelpDialog { get; set; }

        EBrowseView BrowseView { get; set; }

        string AccessToken { get; set;  }

        string FeedOverride { get; set;  }
    }
}
