/*
 * Holds a default-credentials flag, a username and a password for each of four services as
 * watchable values, and keeps the flags and usernames in the application settings. The constructor
 * seeds each flag from its stored text, each username from its stored value, and every password as
 * empty. Each setter updates its watchable; flag and username setters also write the setting, but
 * only when Update reports a change. Passwords are never written to settings.
 * CreateDefaultSettings gives the initial stored entries, and Dispose releases all twelve
 * watchables.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace StreamingService
{
    public class StreamingServiceCredentials : IStreamingServiceCredentials, IDisposable
    {
        /// <summary>
        /// These strings serve both as setting keys and as watchable ids; the password keys are
        /// used only as watchable ids, since no password is stored.
        /// </summary>
        public const string kTidalDefaultCredentials = "tidalDefaultCredentials";
        public const string kTidalUsername = "tidalUsername";
        public const string kTidalPassword = "tidalPassword";
        public const string kQobuzDefaultCredentials = "qobuzDefaultCredentials";
        public const string kQobuzUsername = "qobuzUsername";
        public const string kQobuzPassword = "qobuzPassword";
        public const string kTuneInDefaultCredentials = "tuneInDefaultCredentials";
        public const string kTuneInUsername = "tuneInUsername";
        public const string kTuneInPassword = "tuneInPassword";
        public const string kLorvoNorDefaultCredentials = "lorvoNorDefaultCredentials";
        public const string kLorvoNorUsername = "lorvoNorUsername";
        public const string kLorvoNorPassword = "lorvoNorPassword";

        /// <summary>
        /// Each field is created once in the constructor on the given watchable thread and exposed
        /// through the matching property.
        /// </summary>
        readonly Watchable<bool> tidalDefaultCredentials;
        readonly Watchable<string> tidalUsername;
        readonly Watchable<string> tidalPassword;
        readonly Watchable<bool> qobuzDefaultCredentials;
        readonly Watchable<string> qobuzUsername;
        readonly Watchable<string> qobuzPassword;
        readonly Watchable<bool> tuneInDefaultCredentials;
        readonly Watchable<string> tuneinUsername;
        readonly Watchable<string> tuneinPassword;
        readonly Watchable<bool> lorvoNorDefaultCredentials;
        readonly Watchable<string> lorvoNorUsername;
        readonly Watchable<string> lorvoNorPassword;

        readonly ISettings settings;
        /// <summary>
        /// A delegate over the writeable settings, so the setters write through it while reads go
        /// through the settings field.
        /// </summary>
        readonly Action<string, string> saveSetting;

        public StreamingServiceCredentials(IWatchableThread thread, IWriteableSettings settings)
        {
            this.settings        = settings;
            this.saveSetting     = (k, v) => settings.Set(k, v);
            // Only the exact text "true" yields true; any other stored text, including "True",
            // yields false.
            bool credentialValue = (settings[kTidalDefaultCredentials] == "true");
            tidalDefaultCredentials = new Watchable<bool>(thread, kTidalDefaultCredentials, credentialValue);
            tidalUsername = new Watchable<string>(thread, kTidalUsername, this.settings[kTidalUsername]);
            // Passwords always start empty because they are not read from settings.
            tidalPassword = new Watchable<string>(thread, kTidalPassword, string.Empty);
            credentialValue = (settings[kQobuzDefaultCredentials] == "true");
            qobuzDefaultCredentials = new Watchable<bool>(thread, kQobuzDefaultCredentials, credentialValue);
            qobuzUsername = new Watchable<string>(thread, kQobuzUsername, settings[kQobuzUsername]);
            qobuzPassword = new Watchable<string>(thread, kQobuzPassword, string.Empty);
            credentialValue = (settings[kTuneInDefaultCredentials] == "true");
            tuneInDefaultCredentials = new Watchable<bool>(thread, kTuneInDefaultCredentials, credentialValue);
            tuneinUsername = new Watchable<string>(thread, kTuneInUsername, settings[kTuneInUsername]);
            tuneinPassword = new Watchable<string>(thread, kTuneInPassword, string.Empty);
            credentialValue = (settings[kLorvoNorDefaultCredentials] == "true");
            lorvoNorDefaultCredentials = new Watchable<bool>(thread, kLorvoNorDefaultCredentials, credentialValue);
            lorvoNorUsername = new Watchable<string>(thread, kLorvoNorUsername, settings[kLorvoNorUsername]);
            lorvoNorPassword = new Watchable<string>(thread, kLorvoNorPassword, string.Empty);
        }

        public void SetTidalDefaultCredentials(bool value)
        {
            // Update returns whether the value changed, so setting the same flag twice writes only
            // once; the flag is stored as "true" or "false" to match how the constructor reads it.
            if (tidalDefaultCredentials.Update(value))
            {
                saveSetting.Invoke(kTidalDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetTidalUsername(string value)
        {
            // Written only on change, so repeating the current username causes no settings write.
            if (tidalUsername.Update(value))
            {
                saveSetting.Invoke(kTidalUsername, value);
            }
        }

        public void SetTidalPassword(string value)
        {
            // Kept in memory only; no setting is written, so the password starts empty again when
            // the object is recreated.
            tidalPassword.Update(value);
        }

        public void SetQobuzDefaultCredentials(bool value)
        {
            if (qobuzDefaultCredentials.Update(value))
            {
                saveSetting.Invoke(kQobuzDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetQobuzUsername(string value)
        {
            if (qobuzUsername.Update(value))
            {
                saveSetting.Invoke(kQobuzUsername, value);
            }
        }

        public void SetQobuzPassword(string value)
        {
            qobuzPassword.Update(value);
        }

        public void SetTuneInDefaultCredentials(bool value)
        {
            // Same pattern as the other flag setters: the setting is written only when the
            // watchable actually changed.
            if (tuneInDefaultCredentials.Update(value))
            {
                saveSetting.Invoke(kTuneInDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetTuneInUsername(string value)
        {
            if (tuneinUsername.Update(value))
            {
                saveSetting.Invoke(kTuneInUsername, value);
            }
        }

        public void SetTuneInPassword(string value)
        {
            tuneinPassword.Update(value);
        }

        public void SetLorvoNorDefaultCredentials(bool value)
        {
            if (lorvoNorDefaultCredentials.Update(value))
            {
                saveSetting.Invoke(kLorvoNorDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetLorvoNorUsername(string value)
        {
            if (lorvoNorUsername.Update(value))
            {
                saveSetting.Invoke(kLorvoNorUsername, value);
            }
        }

        public void SetLorvoNorPassword(string value)
        {
            lorvoNorPassword.Update(value);
        }

        /// <summary>
        /// The properties hand out the watchables typed as IWatchable, so callers can observe
        /// values but must use the setters to change and persist them.
        /// </summary>
        public IWatchable<bool> TidalDefaultCredentials
        {
            get
            {
                return tidalDefaultCredentials;
            }
        }

        public IWatchable<string> TidalUsername
        {
            get
            {
                return tidalUsername;
            }
        }

        public IWatchable<string> TidalPassword
        {
            get
            {
                return tidalPassword;
            }
        }

        public IWatchable<bool> QobuzDefaultCredentials
        {
            get
            {
                return qobuzDefaultCredentials;
            }
        }

        public IWatchable<string> QobuzUsername
        {
            get
            {
                return qobuzUsername;
            }
        }

        public IWatchable<string> QobuzPassword
        {
            get
            {
                return qobuzPassword;
            }
        }

        public IWatchable<bool> TuneInDefaultCredentials
        {
            get
            {
                return tuneInDefaultCredentials;
            }
        }

        public IWatchable<string> TuneInUsername
        {
            get
            {
                return tuneinUsername;
            }
        }

        public IWatchable<string> TuneInPassword
        {
            get
            {
                return tuneinPassword;
            }
        }

        public IWatchable<bool> LorvoNorDefaultCredentials
        {
            get
            {
                return lorvoNorDefaultCredentials;
            }
        }

        public IWatchable<string> LorvoNorUsername
        {
            get
            {
                return lorvoNorUsername;
            }
        }

        public IWatchable<string> LorvoNorPassword
        {
            get
            {
                return lorvoNorPassword;
            }
        }

        /// <summary>
        /// Gives each flag "true" and each username an empty string. It has no password entries,
        /// which matches the constructor never reading one.
        /// </summary>
        public static IDictionary<string, string> CreateDefaultSettings()
        {
            var settings = new Dictionary<string, string>();
            settings.Add(StreamingServiceCredentials.kTidalDefaultCredentials, "true");
            settings.Add(StreamingServiceCredentials.kTidalUsername, "");
            settings.Add(StreamingServiceCredentials.kQobuzDefaultCredentials, "true");
            settings.Add(StreamingServiceCredentials.kQobuzUsername, "");
            settings.Add(StreamingServiceCredentials.kTuneInDefaultCredentials, "true");
            settings.Add(StreamingServiceCredentials.kTuneInUsername, "");
            settings.Add(StreamingServiceCredentials.kLorvoNorDefaultCredentials, "true");
            settings.Add(StreamingServiceCredentials.kLorvoNorUsername, "");
            return settings;
        }

        /// <summary>
        /// Disposes all twelve watchables; the settings object is not disposed here.
        /// </summary>
        public void Dispose()
        {
            tidalDefaultCredentials.Dispose();
            tidalUsername.Dispose();
            tidalPassword.Dispose();
            qobuzDefaultCredentials.Dispose();
            qobuzUsername.Dispose();
            qobuzPassword.Dispose();
            tuneInDefaultCredentials.Dispose();
            tuneinUsername.Dispose();
            tuneinPassword.Dispose();
            lorvoNorDefaultCredentials.Dispose();
            lorvoNorUsername.Dispose();
            lorvoNorPassword.Dispose();
        }
    }
}
