/*
 * Keeps the app's user settings as typed properties over an ISecureSettings key-value store, and
 * lets callers watch any property for changes. Most setters log the new value, write it to the
 * store under a fixed key, then call Observe, which passes the value to every watcher registered
 * under that property's name. The access token and the streaming-service passwords are the
 * exception: they live only in private fields of this instance and are never written to the store.
 * Subscribe registers a PropertyWatcher under the property name taken from a lambda, and queues
 * one delivery of the current value on the watchable thread. PropertyWatcher runs each
 * notification on that same thread and removes itself from the watcher table when disposed.
 * StreamingServiceSettingsWrapper exposes part of the streaming-service settings through string
 * keys, converting the boolean ones to and from text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using evtaFen;
using MvvmCross.Platform.Core;
using CyreTro.Os.App;
using meldaTo;
using System.Linq.Expressions;
using Newtonsoft.Json;


namespace Kazoo.Core
{
    public class AppSettings : Kazoo.Core.IAppSettings
    {
        private readonly ILog iLog;
        private readonly ISecureSettings iSettings;
        /// <summary>
        /// A DateTimeFormatInfo built with the parameterless constructor is culture-independent, so
        /// the "s" pattern used in the date log lines gives the same sortable text on every device
        /// locale.
        /// </summary>
        private readonly DateTimeFormatInfo iInvariantDateTimeFormatInfo = new DateTimeFormatInfo();
        /// <summary>
        /// Keys under which each value is stored; renaming one leaves any value already saved under
        /// the old key unreadable through its property, which would then return its default.
        /// </summary>
        private const string kVerboseLogging = "VerboseLogging";
        private const string kInstallId = "InstallId";
        private const string kRoom = "Room";
        /// <summary>
        /// The streaming-service keys are internal rather than private, so other types in this
        /// assembly can refer to the same stored entries.
        /// </summary>
        internal const string kTidalUsername = "TidalUsername";
        internal const string kTidalDefaultCredentials = "TidalDefaultCredentials";
        internal const string kQobuzUsername = "QobuzUsername";
        internal const string kQobuzDefaultCredentials = "QobuzDefaultCredentials";
        internal const string kLorvoNorUsername = "LorvoNorUsername";
        internal const string kLorvoNorDefaultCredentials = "LorvoNorDefaultCredentials";
        internal const string kTuneInUsername = "TuneInUsername";
        internal const string kTuneInDefaultCredentials = "TuneInDefaultCredentials";
        internal const string kDeezerUsername = "DeezerUsername";
        internal const string kDeezerDefaultCredentials = "DeezerDefaultCredentials";
        private const string kUserForename = "UserForename";
        private const string kUserSurname = "UserSurname";
        private const string kEmail = "Email";
        private const string kLastCrash = "LastCrash";
        private const string kBetaUpdates = "BetaUpdates";
        private const string kSelectedTile = "SelectedTile";
        private const string kSelectedMediaServer = "SelectedMediaServer";
        private const string kSelectedMediaServers = "SelectedMediaServers";
        private const string kAutoLock = "AutoLock";
        private const string kNextRegistrationContactDate = "NextRegistrationContactDate";
        private const string kSubnet = "Subnet";
        private const string kVersion = "Version";
        private const string kBrowseView = "BrowseView";
        private const string kPrivacyAgreed = "PrivacyAgreed";
        private const string kSendAnonymousStatistics = "SendAnonymousStatistics";
        private const string kSendCrashReports = "SendCrashReports";
        private const string kAcknowledgedNewsCampaigns = "AcknowledgedNewsCampaigns";
        private const string kShownSpotifyHelpDialog = "ShownSpotifyHelpDialog";
        private const string kFeedOverride = "FeedOverride";

        /// <summary>
        /// Held only in memory: these fields start as null for each new instance, and their setters
        /// never write to iSettings.
        /// </summary>
        private string iTidalPassword;
        private string iQobuzPassword;
        private string iTuneInPassword;
        private string iLorvoNorPassword;
        private string iDeezerPassword;
        private string iAccessToken;

        private readonly IWatchableThread iWatchableThread;
        /// <summary>
        /// Maps a property name to the watchers subscribed to it. Subscribe creates each list on
        /// first use, and lists are never taken out of the table. Every read and write locks on the
        /// dictionary itself.
        /// </summary>
        private readonly IDictionary<string, IList<IPropertyWatcher>> iPropertyWatchers;

        public AppSettings(IWatchableThread aWatchableThread, ILog aLog, ISecureSettings aSettings)
        {
            // The watcher table must exist before the InstallId check below, because the InstallId
            // setter calls Observe, which locks and reads it.
            iWatchableThread = aWatchableThread;
            iLog = aLog;
            iSettings = aSettings;
            iPropertyWatchers = new Dictionary<string, IList<IPropertyWatcher>>();

            // Gives the install a new GUID once, on the first run with an empty store; later
            // instances read the saved value back and keep it. Going through the setter also logs
            // it and calls Observe, which reaches no watchers this early.
            if (string.IsNullOrEmpty(InstallId))
            {
                InstallId = Guid.NewGuid().ToString();
            }
        }

        public string ToJson { get { return iSettings.ToJson; } }

        public uint Version
        {
            get
            {
                // Reads 1 when no version has been stored yet.
                return iSettings.GetValueOrDefault<uint>(kVersion, 1);
            }
            set
            {
            	iLog.Write("Version : " + value.ToString());
            	iSettings.AddOrUpdateValue(kVersion, value);

                // Observe runs after the store write, so a watcher that reads the property back
                // sees the new value.
                Observe(() => Version, value);
            }
        }

        public EAutoLock AutoLock
        {
            get
            {
                // Defaults to EAutoLock.Never until a value is stored.
                return iSettings.GetValueOrDefault<EAutoLock>(kAutoLock, EAutoLock.Never);
            }
            set
            {
                iLog.Write("AutoLock : " + value.ToString());
                iSettings.AddOrUpdateValue(kAutoLock, value);

                Observe(() => AutoLock, value);
            }
        }

        public EBrowseView BrowseView
        {
            get
            {
                return iSettings.GetValueOrDefault<EBrowseView>(kBrowseView, EBrowseView.Auto);
            }
            set
            {
                iLog.Write("BrowseView : " + value.ToString());
                iSettings.AddOrUpdateValue(kBrowseView, value);

                Observe(() => BrowseView, value);
            }
        }

        public DateTime NextRegistrationContactDate
        {
            get
            {
                // The default is computed on each read, so until a date is stored, every read
                // returns seven days after the moment of that read rather than a fixed date.
                return iSettings.GetValueOrDefault(kNextRegistrationContactDate, DateTime.Now.AddDays(7));
            }
            set
            {
            	// Logged in the invariant sortable format, so the text is the same on every
            	// locale.
            	iLog.Write("NextRegistrationContactDate : " + value.ToString("s", iInvariantDateTimeFormatInfo));
                iSettings.AddOrUpdateValue(kNextRegistrationContactDate, value);

                Observe(() => NextRegistrationContactDate, value);
            }
        }

        public bool VerboseLogging
        {
            get
            {
                return iSettings.GetValueOrDefault(kVerboseLogging, false);
            }
            set
            {
            	iLog.Write("VerboseLogging : " + value.ToString());
            	iSettings.AddOrUpdateValue(kVerboseLogging, value);

                Observe(() => VerboseLogging, value);
            }
        }

        public bool ShownSpotifyHelpDialog
        {
            get
            {
                return iSettings.GetValueOrDefault(kShownSpotifyHelpDialog, false);
            }
            set
            {
                iLog.Write("ShownSpotifyHelpDialog : " + value.ToString());
                iSettings.AddOrUpdateValue(kShownSpotifyHelpDialog, value);

                Observe(() => ShownSpotifyHelpDialog, value);
            }
        }

        public string InstallId
        {
            get
            {
                // Empty only before the constructor has run its first-install check; after that a
                // GUID string is always present.
                return iSettings.GetValueOrDefault(kInstallId, string.Empty);
            }
            // The setter is internal, so outside this assembly the ID can only be read; the
            // constructor is where it gets assigned.
            internal set
            {
                iLog.Write("InstallId : " + value);
                iSettings.AddOrUpdateValue(kInstallId, value);

                Observe(() => InstallId, value);
            }
        }

        public string FeedOverride
        {
            get
            {
                // An empty string is returned when no override has been stored.
                return iSettings.GetValueOrDefault(kFeedOverride, string.Empty);
            }
            set
            {
                iLog.Write("FeedOverride : " + value);
                iSettings.AddOrUpdateValue(kFeedOverride, value);

                Observe(() => FeedOverride, value);
            }
        }

        /// <summary>
        /// Kept in a field only, like the passwords; it is never written to iSettings, so each new
        /// instance starts with null.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return iAccessToken;
            }
            set
            {
                iAccessToken = value;
                Observe(() => AccessToken, value);
            }
        }

        public bool BetaUpdates
        {
            get
            {
                return iSettings.GetValueOrDefault(kBetaUpdates, false);
            }
            set
            {
                iLog.Write("Beta Updates : " + value.ToString());
                iSettings.AddOrUpdateValue(kBetaUpdates, value);
                Observe(() => BetaUpdates, value);
            }
        }

        public string Room
        {
            get
            {
                return iSettings.GetValueOrDefault(kRoom, string.Empty);
            }
            set
            {
                iLog.Write("Room : " + value);
                iSettings.AddOrUpdateValue(kRoom, value);

                Observe(() => Room, value);
            }
        }

        public string TidalUsername
        {
            get
            {
                return iSettings.GetValueOrDefault(kTidalUsername, String.Empty);
            }
            set
            {
                iLog.Write("TidalUsername : " + value);
                iSettings.AddOrUpdateValue(kTidalUsername, value);

                Observe(() => TidalUsername, value);
            }
        }

        /// <summary>
        /// Memory-only, unlike TidalUsername: a fresh instance returns null until a value is
        /// assigned, through this setter or the wrapper's "tidalPassword" key.
        /// </summary>
        public string TidalPassword
        {
            get
            {
                return iTidalPassword;
            }
            set
            {
                iTidalPassword = value;
                Observe(() => TidalPassword, value);
            }
        }

        /// <summary>
        /// Stored as a boolean; StreamingServiceSettingsWrapper exposes it as "True" or "False"
        /// text.
        /// </summary>
        public bool TidalDefaultCredentials
        {
            get
            {
                return iSettings.GetValueOrDefault(kTidalDefaultCredentials, false);
            }
            set
            {
                iLog.Write("TidalDefaultCredentials : " + value.ToString());
                iSettings.AddOrUpdateValue(kTidalDefaultCredentials, value);
                Observe(() => TidalDefaultCredentials, value);
            }
        }

        public string QobuzUsername
        {
            get
            {
                return iSettings.GetValueOrDefault(kQobuzUsername, String.Empty);
            }
            set
            {
                iLog.Write("QobuzUsername : " + value);
                iSettings.AddOrUpdateValue(kQobuzUsername, value);

                Observe(() => QobuzUsername, value);
            }
        }

        public string QobuzPassword
        {
            get
            {
                return iQobuzPassword;
            }
            set
            {
                iQobuzPassword = value;
                Observe(() => QobuzPassword, value);
            }
        }

        public bool QobuzDefaultCredentials
        {
            get
            {
                return iSettings.GetValueOrDefault(kQobuzDefaultCredentials, false);
            }
            set
            {
                iLog.Write("QobuzDefaultCredentials : " + value.ToString());
                iSettings.AddOrUpdateValue(kQobuzDefaultCredentials, value);
                Observe(() => QobuzDefaultCredentials, value);
            }
        }

        public string LorvoNorUsername
        {
            get
            {
                return iSettings.GetValueOrDefault(kLorvoNorUsername, String.Empty);
            }
            set
            {
                iLog.Write("LorvoNorUsername : " + value);
                iSettings.AddOrUpdateValue(kLorvoNorUsername, value);

                Observe(() => LorvoNorUsername, value);
            }
        }

        public string LorvoNorPassword
        {
            get
            {
                return iLorvoNorPassword;
            }
            set
            {
                iLorvoNorPassword = value;
                Observe(() => LorvoNorPassword, value);
            }
        }

        public bool LorvoNorDefaultCredentials
        {
            get
            {
                return iSettings.GetValueOrDefault(kLorvoNorDefaultCredentials, false);
            }
            set
            {
                iLog.Write("LorvoNorDefaultCredentials : " + value.ToString());
                iSettings.AddOrUpdateValue(kLorvoNorDefaultCredentials, value);
                Observe(() => LorvoNorDefaultCredentials, value);
            }
        }

        public string TuneInUsername
        {
            get
            {
                return iSettings.GetValueOrDefault(kTuneInUsername, String.Empty);
            }
            set
            {
                iLog.Write("TuneInUsername : " + value);
                iSettings.AddOrUpdateValue(kTuneInUsername, value);

                Observe(() => TuneInUsername, value);
            }
        }

        public string TuneInPassword
        {
            get
            {
                return iTuneInPassword;
            }
            set
            {
                iTuneInPassword = value;
                Observe(() => TuneInPassword, value);
            }
        }

        public bool TuneInDefaultCredentials
        {
            get
            {
                return iSettings.GetValueOrDefault(kTuneInDefaultCredentials, false);
            }
            set
            {
                iLog.Write("TuneInDefaultCredentials : " + value.ToString());
                iSettings.AddOrUpdateValue(kTuneInDefaultCredentials, value);
                Observe(() => TuneInDefaultCredentials, value);
            }
        }

        public string DeezerUsername
        {
            // Uses the same store-then-Observe pattern as the other username properties, but
            // StreamingServiceSettingsWrapper has no key for any Deezer setting.
            get => iSettings.GetValueOrDefault(kDeezerUsername, string.Empty);
            set
            {
                iLog.Write("Deezer Username: " + value);
                iSettings.AddOrUpdateValue(kDeezerUsername, value);

                Observe(() => DeezerUsername, value);
            }
        }

        public string DeezerPassword
        {
            get => iDeezerPassword;
            set
            {
                iDeezerPassword = value;
                Observe(() => DeezerPassword, value);
            }
        }

        public bool DeezerDefaultCredentials
        {
            get => iSettings.GetValueOrDefault(kDeezerDefaultCredentials, false);
            set
            {
                iLog.Write("Deezer Default Credentials: " + value);
                iSettings.AddOrUpdateValue(kDeezerDefaultCredentials, value);
                Observe(() => DeezerDefaultCredentials, value);
            }
        }

        public string UserForename
        {
            get
            {
                return iSettings.GetValueOrDefault(kUserForename, string.Empty);
            }
            set
            {
                iLog.Write("UserForename : " + value);
                iSettings.AddOrUpdateValue(kUserForename, value);

                Observe(() => UserForename, value);
            }
        }

        public string UserSurname
        {
            get
            {
                return iSettings.GetValueOrDefault(kUserSurname, string.Empty);
            }
            set
            {
            	iLog.Write("UserSurname : " + value);
                iSettings.AddOrUpdateValue(kUserSurname, value);

                Observe(() => UserSurname, value);
            }
        }

        public string Email
        {
            get
            {
                return iSettings.GetValueOrDefault(kEmail, string.Empty);
            }
            set
            {
                iLog.Write("Email : " + value);
                iSettings.AddOrUpdateValue(kEmail, value);

                Observe(() => Email, value);
            }
        }

        public DateTime LastCrash
        {
            get
            {
                // DateTime.MinValue is returned when no crash time has been stored.
                return iSettings.GetValueOrDefault(kLastCrash, DateTime.MinValue);
            }
            set
            {
            	iLog.Write("LastCrash : " + value.ToString("s", iInvariantDateTimeFormatInfo));
                iSettings.AddOrUpdateValue(kLastCrash, value);

                Observe(() => LastCrash, value);
            }
        }



        public string SelectedTile
        {
            get
            {
                return iSettings.GetValueOrDefault(kSelectedTile, string.Empty);
            }
            set
            {
                iLog.Write("SelectedTile : " + value);
                iSettings.AddOrUpdateValue(kSelectedTile, value);

                Observe(() => SelectedTile, value);
            }
        }

        public SelectedMediaServerSetting SelectedMediaServer
        {
            get
            {
                // The typed null cast fixes the generic type argument of GetValueOrDefault, so the
                // stored entry is read back as SelectedMediaServerSetting and null is the
                // fallback.
                return iSettings.GetValueOrDefault(kSelectedMediaServer, (SelectedMediaServerSetting)null);
            }
            set
            {
            	// The null-conditional turns a null setting into an empty log suffix instead of a
            	// call on null.
            	iLog.Write("kSelectedMediaServer : " + (value?.ToString()));
                iSettings.AddOrUpdateValue(kSelectedMediaServer, value);

                Observe(() => SelectedMediaServer, value);
            }
        }

        public List<MediaServerSetting> SelectedMediaServers
        {
            get
            {
                // Returns null, not an empty list, when no servers have been stored; callers must
                // handle that case.
                return iSettings.GetValueOrDefault(kSelectedMediaServers, (List<MediaServerSetting>)null);
            }
            set
            {
                // Each server's ToString is bracketed and comma-joined, so two servers A and B log
                // as "[A], [B]".
                iLog.Write("Setting SelectedMediaServers : " + string.Join(", ", value.Select(v => $"[{v}]")));
                // The list is stored with IList<MediaServerSetting> as the explicit type argument,
                // while the getter asks for List<MediaServerSetting>.
                iSettings.AddOrUpdateValue<IList<MediaServerSetting>>(kSelectedMediaServers, value);

                Observe(() => SelectedMediaServers, value);
            }
        }

        public List<uint> AcknowledgedNewsCampaigns
        {
            get
            {
                // The fallback is a new empty list for each read. Adding to a returned list calls
                // no watcher; the change is only stored and announced when the list is assigned
                // back through the setter.
                return iSettings.GetValueOrDefault(kAcknowledgedNewsCampaigns, new List<uint>());
            }
            set
            {
                iLog.Write("Setting AcknowledgedNewsCampaigns : " + string.Join(", ", value.Select(v => $"[{v}]")));
                iSettings.AddOrUpdateValue<IList<uint>>(kAcknowledgedNewsCampaigns, value);

                Observe(() => AcknowledgedNewsCampaigns, value);
            }
        }

        public bool PrivacyAgreed
        {
            get
            {
                return iSettings.GetValueOrDefault(kPrivacyAgreed, false);
            }
            set
            {
                iLog.Write("Setting PrivacyAgreed : " + value);
                iSettings.AddOrUpdateValue(kPrivacyAgreed, value);

                Observe(() => PrivacyAgreed, value);
            }
        }

        public bool SendAnonymousStatistics
        {
            get
            {
                // Defaults to true, so statistics are sent unless the user turns them off;
                // SendCrashReports below has the same default.
                return iSettings.GetValueOrDefault(kSendAnonymousStatistics, true);
            }
            set
            {
                iLog.Write("Setting SendAnonymouseStatistics : " + value);
                iSettings.AddOrUpdateValue(kSendAnonymousStatistics, value);
                Observe(() => SendAnonymousStatistics, value);
            }
        }

        public bool SendCrashReports
        {
            get
            {
                return iSettings.GetValueOrDefault(kSendCrashReports, true);
            }
            set
            {
                iLog.Write("SendCrashReports : " + value.ToString());
                iSettings.AddOrUpdateValue(kSendCrashReports, value);

                Observe(() => SendCrashReports, value);
            }
        }

        private void Observe<T>(Expression<Func<T>> aPropertyExpression, T aValue)
        {
            // The table key is the property name resolved from the lambda, just as Subscribe
            // resolves it, so both must name the same property for a notification to reach its
            // subscriber.
            string propertyName = this.GetPropertyNameFromExpression(aPropertyExpression);

            // Holds the same lock that Subscribe and watcher disposal use, so the list cannot
            // change while it is enumerated. Watchers added by Subscribe are PropertyWatcher
            // instances, whose Notify only queues work, so no callback runs inside this lock. A
            // property with no subscribers is skipped.
            lock (iPropertyWatchers)
            {
                if (iPropertyWatchers.ContainsKey(propertyName))
                {
                    var watchers = iPropertyWatchers[propertyName];

                    foreach (var w in watchers)
                    {
                        w.Notify(aValue);
                    }
                }
            }
        }
        /// <summary>
        /// Registers aValue to be called with each new value of the property named by the lambda,
        /// and returns the watcher; disposing it removes the subscription.
        /// </summary>
        public IDisposable Subscribe<T>(Expression<Func<T>> aPropertyExpression, Action<T> aValue)
        {
            string propertyName = this.GetPropertyNameFromExpression(aPropertyExpression);
            // The dispose callback takes the watcher out of its property's list under the table
            // lock. The list is guaranteed to exist by then, because it is created below before
            // the watcher is returned.
            PropertyWatcher<T> watcher = new PropertyWatcher<T>(iWatchableThread, aValue, w => {
                lock (iPropertyWatchers)
                {
                    iPropertyWatchers[propertyName].Remove(w);
                }
            }
            );

            // Creates the property's list on its first subscription, then appends the watcher; two
            // subscriptions with the same callback are two separate entries.
            lock (iPropertyWatchers)
            {
                if (!iPropertyWatchers.ContainsKey(propertyName))
                {
                    iPropertyWatchers[propertyName] = new List<IPropertyWatcher>();
                }

                iPropertyWatchers[propertyName].Add(watcher);
            }

            // Queues one call with the property's current value, so a subscriber gets a starting
            // value without waiting for the next change.
            iWatchableThread.Schedule(() =>
            {
                lock (iPropertyWatchers)
                {
                    // Skips that first call if the watcher was disposed before the queued work
                    // ran. The check and the call happen under the table lock, so aValue runs
                    // while the lock is held; the call is made directly, not through
                    // PropertyWatcher.Notify.
                    if (iPropertyWatchers[propertyName].Contains(watcher))
                    {
                        // The expression is compiled when this queued work runs, so the getter is
                        // read at that moment, not when Subscribe was called.
                        aValue(aPropertyExpression.Compile().Invoke());
                    }
                }
            });

            return watcher;
        }

        public uint Subnet
        {
            get
            {
                return iSettings.GetValueOrDefault(kSubnet, (uint)0);
            }
            set
            {
            	string subnetAsIpAddress = String.Format("{0}.{1}.{2}.{3}", (value & 0xff), ((value >> 8) & 0xff), ((value >> 16) & 0xff), (value >> 24));
            	iLog.Write("Subnet: " + subnetAsIpAddress);
                iSettings.AddOrUpdateValue(kSubnet, value);

                Observe(() => Subnet, value);
            }
        }
        /// <summary>
        /// Gives direct access to the underlying store; writes made through it skip the logging and
        /// watcher notification that the properties perform.
        /// </summary>
        public ISecureSettings SecureSettings => iSettings;
    }

    /// <summary>
    /// Exposes the Tidal, Qobuz, LorvoNor and TuneIn settings of one AppSettings through
    /// lower-camel-case string keys, reading and writing the same properties. Usernames and flags
    /// therefore still reach the store, and passwords stay in memory.
    /// </summary>
    class StreamingServiceSettingsWrapper : IWriteableSettings, CyreTro.Os.App.ISettings
    {
        private readonly AppSettings settings;
        public StreamingServiceSettingsWrapper(AppSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// The indexer is read-only; writes go through Set.
        /// </summary>
        public string this[string key] => GetValue(key);

        /// <summary>
        /// Maps twelve keys, three per service. Boolean flags come back as "True" or "False" from
        /// bool.ToString, and passwords come back as null until assigned.
        /// </summary>
        private string GetValue(string key)
        {
            switch (key)
            {
                case "lorvoNorDefaultCredentials": return settings.LorvoNorDefaultCredentials.ToString();
                case "lorvoNorUsername": return settings.LorvoNorUsername;
                case "lorvoNorPassword": return settings.LorvoNorPassword;
                case "qobuzDefaultCredentials": return settings.QobuzDefaultCredentials.ToString();
                case "qobuzUsername": return settings.QobuzUsername;
                case "qobuzPassword": return settings.QobuzPassword;
                case "tidalDefaultCredentials": return settings.TidalDefaultCredentials.ToString();
                case "tidalUsername": return settings.TidalUsername;
                case "tidalPassword": return settings.TidalPassword;
                case "tuneInDefaultCredentials": return settings.TuneInDefaultCredentials.ToString();
                case "tuneInUsername": return settings.TuneInUsername;
                case "tuneInPassword": return settings.TuneInPassword;
                default:
                    // For any other key this branch returns an empty string, after the Do.Assert
                    // call.
                    Do.Assert(false, "Settings wrapper is attempting to get a settings value not yet mapped.");
                    return string.Empty;
            }
        }

        public void Set(string key, string value) => SetValue(key, value);

        /// <summary>
        /// Mirrors GetValue key for key. The setters log, store and notify exactly as if the
        /// property were assigned directly.
        /// </summary>
        private void SetValue(string key, string value)
        {
            switch (key)
            {
                // bool.Parse ignores letter case, so "true" and "True" both work, but it throws on
                // other text, and on null it throws ArgumentNullException.
                case "lorvoNorDefaultCredentials": settings.LorvoNorDefaultCredentials = bool.Parse(value); break;
                case "lorvoNorUsername": settings.LorvoNorUsername = value; break;
                case "lorvoNorPassword": settings.LorvoNorPassword = value; break;
                case "qobuzDefaultCredentials": settings.QobuzDefaultCredentials = bool.Parse(value); break;
                case "qobuzUsername": settings.QobuzUsername = value; break;
                case "qobuzPassword": settings.QobuzPassword = value; break;
                case "tidalDefaultCredentials": settings.TidalDefaultCredentials = bool.Parse(value); break;
                case "tidalUsername": settings.TidalUsername = value; break;
                case "tidalPassword": settings.TidalPassword = value; break;
                case "tuneInDefaultCredentials": settings.TuneInDefaultCredentials = bool.Parse(value); break;
                case "tuneInUsername": settings.TuneInUsername = value; break;
                case "tuneInPassword": settings.TuneInPassword = value; break;
                default:
                    // A key that is not mapped changes no setting.
                    Do.Assert(false, "Settings wrapper is attempting to set a settings value not yet mapped.");
                    break;
            }
        }
    }

    /// <summary>
    /// A single subscription: it delivers values to one callback on the watchable thread, and on
    /// disposal it reports itself to the owner through the iDisposed callback.
    /// </summary>
    class PropertyWatcher<T> : IPropertyWatcher, IDisposable
    {
        private IWatchableThread iWatchableThread;
        private Action<T> iCallback;
        private Action<IPropertyWatcher> iDisposed;
        /// <summary>
        /// Disposed first in Dispose; each queued callback is wrapped in its WhenNotDisposed call.
        /// </summary>
        private DisposeHandler iDisposeHandler;
        public PropertyWatcher(IWatchableThread aWatchableThread, Action<T> aCallback, Action<IPropertyWatcher> aDisposed)
        {
            iWatchableThread = aWatchableThread;
            iCallback = aCallback;
            iDisposed = aDisposed;
            iDisposeHandler = new DisposeHandler();
        }

        /// <summary>
        /// Generic in TValue because Observe receives watchers as IPropertyWatcher. The value
        /// captured here is delivered later on the watchable thread, so the callback gets the value
        /// at the time of the notification, even if a newer one has been set since.
        /// </summary>
        public void Notify<TValue>(TValue aValue)
        {
            iWatchableThread.Schedule(() => {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    // Convert.ChangeType turns the value into T; when the value already has type
                    // T, it is passed through unchanged.
                    iCallback((T)Convert.ChangeType(aValue, typeof(T)));
                }
                );
            }
            );
        }
        /// <summary>
        /// The handler is disposed before the watcher asks its owner to remove it, so notifications
        /// still queued go through a handler that is already disposed.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iDisposed(this);
        }
    }
}
