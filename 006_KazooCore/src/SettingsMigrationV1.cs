/*
 * Copies settings from the legacy Options.xml file into AppSettings and, on Windows and iOS, moves
 * local playlist files to their newer folder. Migrate is the entry point. On WinRT it starts a
 * background migration that deletes the legacy file when done; elsewhere it runs only while
 * AppSettings.Version is 1 and then sets it to 2. Both paths turn the file's XML entries into a
 * key/value dictionary with ReadSettings and map known keys onto AppSettings, where a missing or
 * unparsable value leaves the current setting as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyreTro.Os.App;
using CyreTro.Xen;
using MvvmCross.Platform;
using meldaTo;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Kazoo.Core
{
	internal class SettingsMigrationV1
	{
		readonly AppSettings iAppSettings;
		readonly ILog iLog;
		readonly ISystemInfo iSystemInfo;
		readonly IFileSystem iFileSystem;
		readonly string iUserDataPath;

		public SettingsMigrationV1(AppSettings aAppSettings, ILog aLog, ISystemInfo aSystemInfo, IFileSystem aFileSystem, string aUserDataPath)
		{
			iAppSettings = aAppSettings;
			iLog = aLog;
			iSystemInfo = aSystemInfo;
			iFileSystem = aFileSystem;
			iUserDataPath = aUserDataPath;
		}

		public void Migrate()
		{
			// The WinRT path has no version check; on later runs it stops early once the legacy
			// file has been deleted.
			if (iSystemInfo.Platform == EPlatform.WinRT)
			{
				TryPerformMigrationWinRT();
			}
			else if (iAppSettings.Version == 1)
			{
				TryPerformMigration();
				
				// Increment version so we don't try & migrate again.
				iAppSettings.Version = 2;
			}
		}

        void TryPerformMigrationWinRT()
		{
			try
			{
                // The task is started and not awaited, so Migrate returns at once. The token,
                // cancelled after 500 ms, is passed to Task.Run and to the file calls.
                var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
                var token = cts.Token;

				Task.Run(() => WinRTSettingsMigrationV1(token), token);
			}
			catch (AggregateException ex)
			{
				iLog.Write("Exception while attempting to migrate settings: {0}", ex.GetBaseException());
				ex.Handle(_ => true);
			}
			catch (Exception ex)
			{
				iLog.Write("Exception while attempting to migrate settings: {0}", ex);
			}
		}

		void WinRTSettingsMigrationV1(CancellationToken aCancellationToken)
		{
			// Runs on a pool thread and blocks on each asynchronous call with Result, so a failure
			// or cancellation surfaces as an AggregateException from that call.
			var root = iFileSystem.CreateLocalApplicationStorage().Result;
			const string path = "Options.xml";

            var legacyFileExists = root.CheckExistsAsync(path, aCancellationToken).Result;

            if (legacyFileExists != EFileSystemPresence.FileExists)
            {
                return;
            }

			iLog.Write("Legacy settings file found.");

			var file = root.GetFileAsync(path, aCancellationToken).Result;
			var contents = file.ReadAllTextAsync().Result;

			if (string.IsNullOrEmpty(contents))
			{
				iLog.Write("Legacy settings file contained no content.");
				return;
			}

			var settings = ReadSettings(contents);

			if (!settings.Any())
			{
				iLog.Write("Legacy settings file contained no settings.");
				return;
			}

			Migrate(settings);

			iLog.Write("Migration complete.");

            // Deleting only after Migrate means the file is removed once its values are in
            // AppSettings, so a later start finds nothing to migrate.
            file.DeleteAsync().Wait(aCancellationToken);

            iLog.Write("Legacy settings file deleted.");
		}

		void TryPerformMigration()
		{
			if (iSystemInfo.Platform == EPlatform.Windows || iSystemInfo.Platform == EPlatform.iOS)
			{
				// Migrate V1 (MajorVersion 1) to local playlists
				// this must be done before reading Legacy file,
				// since the Legacy file changes the root folder
				// for app data
				TryMigrateLocalPlaylistsV1();
			}

			// This path reads the legacy file but does not delete it; the Version bump in Migrate
			// stops a second run.
			var contents = ReadLegacyFile();

			if (!string.IsNullOrEmpty(contents))
			{
				var settings = ReadSettings(contents);
				Migrate(settings);
			}
		}

		internal string ReadLegacyFile()
		{
			try
			{
                // The work runs on another task and is waited on with Result. Any failure arrives
                // wrapped in AggregateException, is logged, and returns null.
                return Task.Factory.StartNew(() =>
                {
					var filePath = iUserDataPath;
        
					// On Windows and iOS the legacy Options.xml lives under
					// Kazoo rather than Peldevio/Kazoo in the user data path.
					if (iSystemInfo.Platform == EPlatform.Windows || iSystemInfo.Platform == EPlatform.iOS)
						{
							var removeFolder = iFileSystem.Combine("Peldevio", "Kazoo");
							// On these platforms the file lives under Kazoo, not Peldevio/Kazoo. For
							// example, ".../Peldevio/Kazoo" becomes ".../Kazoo".
							filePath = iFileSystem.Combine(filePath.Replace(removeFolder, "Kazoo"));
						}

					var fileName = iFileSystem.Combine(filePath, "Options.xml");
					// A null file yields null, which the caller treats like empty text: nothing to
					// migrate.
					var file = Task.Run(() => iFileSystem.GetFileFromPathAsync(fileName, CancellationToken.None)).Result;
					if (file != null)
						return Task.Run(() => file.ReadAllTextAsync()).Result;
					else 
						return null;
				}).Result;
			}
			catch (AggregateException ex)
			{
				iLog.Write("Exception reading legacy settings file: " + ex.GetBaseException());
				ex.Handle(_ => true);
				return null;
			}
		}

		bool TryMigrateLocalPlaylistsV1()
		{
			var task = Task.Run(async () =>
			{
				// remove Peldevio/Kazoo from the user data path to get to 
				// the root folder
				var rootPath = iUserDataPath.Replace(iFileSystem.Combine("Peldevio", "Kazoo"), "");
				var rootFolder = await iFileSystem.GetFolderFromPathAsync(rootPath, CancellationToken.None);

				var oldPlaylistsLocation = iFileSystem.Combine("Kazoo", "Data", "peldevio.co.uk.kazoo", "Playlists");
				var newPlaylistsLocation = iFileSystem.Combine("Peldevio", "Kazoo", "Data", "peldevio.co.uk.kazoo", "Playlists");

                iLog.Write("TryMigrateLocalPlaylistsV1: from root:" + rootPath + "/" + oldPlaylistsLocation + " to " + rootPath + "/" + newPlaylistsLocation);

                // is there already playlist data here?
				var newFolderExists = await rootFolder.CheckExistsAsync(newPlaylistsLocation, CancellationToken.None);

				// if data already exists in the new location ignore legacy data
				if(newFolderExists != EFileSystemPresence.FolderExists)
				{
					var oldFolderExists = await rootFolder.CheckExistsAsync(oldPlaylistsLocation, CancellationToken.None);

					// only migrate if the old location exists
					if (oldFolderExists == EFileSystemPresence.FolderExists)
					{
						var oldFolder = await rootFolder.GetFolderAsync(oldPlaylistsLocation, CancellationToken.None);
						// by default, create in new folder
						var newFolder = await rootFolder.CreateFolderAsync(newPlaylistsLocation, EFileSystemCollisionOption.ReplaceExisting, CancellationToken.None);

						try
						{
							var files = await oldFolder.GetFilesAsync(CancellationToken.None);
							// Each file is copied as text under the same name and the old files
							// stay in place. A failure part way leaves the files copied so far,
							// and because the new folder then exists, a later call skips the copy.
							foreach (var file in files)
							{
	                            iLog.Write("TryMigrateLocalPlaylistsV1: Migrating playlist: " + file.Name);
								var contents = await file.ReadAllTextAsync();
								var newFile = await newFolder.CreateFileAsync(file.Name, EFileSystemCollisionOption.ReplaceExisting, CancellationToken.None);
								await newFile.WriteAllTextAsync(contents);
							}
						}
						catch
						{
							throw;
						}
					}
					else
					{
                        iLog.Write("TryMigrateLocalPlaylistsV1: Old Playlists location does not exist: " + rootPath + "/" + oldPlaylistsLocation);
					}

				}
				else
				{
                    iLog.Write("TryMigrateLocalPlaylistsV1: New Playlists location exists: " + rootPath + "/" + newPlaylistsLocation);
				}
			});

			try
			{
				// Wait rethrows task failures as AggregateException, which is logged and reported
				// as false.
				task.Wait();
				return true;
			}
			catch (AggregateException ex)
			{
                iLog.Write("TryMigrateLocalPlaylistsV1: Exception migrating local playlists location: " + ex.GetBaseException());
				ex.Handle(_ => true);
				return false;
			}
		}


        // This method is a custom implementation inside the new codebase
 		// for migrating settings from mainVersion 1, it makes
		// no compatability guarantees about future changes
		internal IDictionary<string, string> ReadSettings(string aSettingsFileContents)
		{
			var settings = new Dictionary<string, string>();

			try
			{
				// Expected shape: a Dictionary root with Entry children, each holding Key and
				// Value elements. Malformed XML, a missing element or a duplicate Key throws, and
				// the entries added before the failure are still returned.
				var doc = XDocument.Parse(aSettingsFileContents);
				var dictionary = doc.Element("Dictionary");
				var entries = dictionary.Elements("Entry");
				var xsettings = entries.Select(e =>
					new KeyValuePair<string, string>(e.Element("Key").Value, e.Element("Value").Value));

				foreach (var xsetting in xsettings)
				{
					settings.Add(xsetting.Key, xsetting.Value);
				}
			}
			catch (Exception e)
			{
				iLog.Write("Failed to migrate settings: ", e);
			}

			return settings;
		}

		internal void Migrate(IDictionary<string, string> aOptions)
		{
			// Each setting passes its current value as the default, so absent keys and parse
			// failures leave it unchanged.
			iAppSettings.InstallId = Get(aOptions, "lorbeTorRunner.installId", iAppSettings.InstallId, s => s);
			
			// The same username key feeds both name fields; e.g. "a b c" gives forename "a b" and
			// surname "c".
			iAppSettings.UserForename = Get(aOptions, "lorbeTorRunner.username", iAppSettings.UserForename, s => SplitName(s).Item1);
			iAppSettings.UserSurname = Get(aOptions, "lorbeTorRunner.username", iAppSettings.UserSurname, s => SplitName(s).Item2);
			
			iAppSettings.Email = Get(aOptions, "lorbeTorRunner.useremail", iAppSettings.Email, s => s);
			
			iAppSettings.Room = Get(aOptions, "kazoo.room", iAppSettings.Room, s => s);
			
			// Streaming services.
			iAppSettings.TidalUsername = Get(aOptions, "kazoo.tidal.username", iAppSettings.TidalUsername, s => s);
			iAppSettings.QobuzUsername = Get(aOptions, "kazoo.qobuz.username", iAppSettings.QobuzUsername, s => s);
			iAppSettings.TuneInUsername = Get(aOptions, "kazoo.tunein.username", iAppSettings.TuneInUsername, s => s);
			
			// Misc Settings.
			iAppSettings.NextRegistrationContactDate = Get(aOptions, "kazoo.nextRegistrationContact", iAppSettings.NextRegistrationContactDate, MigrateNextRegistrationContact);
			iAppSettings.SelectedMediaServer = Get(aOptions, "kazoo.server", iAppSettings.SelectedMediaServer, MigrateMediaServerSetting);
			iAppSettings.AutoLock = Get(aOptions, "lorbeTorRunner.autolock", iAppSettings.AutoLock, MigrateAutoLockSetting);
			// uint.Parse and bool.Parse throw on malformed text; Get catches this, logs it and
			// keeps the current value.
			iAppSettings.Subnet = Get(aOptions, "kazoo.subnet", iAppSettings.Subnet, s => uint.Parse(s));
			iAppSettings.BetaUpdates = Get(aOptions, "lorbeTorRunner.beta", iAppSettings.BetaUpdates, s => bool.Parse(s));
			iAppSettings.SelectedTile = Get(aOptions, "kazoo.viewstate", iAppSettings.SelectedTile, MigrateSelectedTile);
		}

		/// <summary>
		/// Maps the legacy CurrentSourceType to a tile name. NONE maps to null, clearing the
		/// selection. An unknown type throws KeyNotFoundException, and Get then keeps the current
		/// tile.
		/// </summary>
		static readonly Dictionary<string, string> ksourceTileLookup = new Dictionary<string, string>() {
			{ "NONE", null },
			{ "MUSICLIBRARY", "My Music" },
			{ "PLAYLISTS", "My Playlists" },
			{ "RADIO", "Radio" },
			{ "TIDAL", "TIDAL" },
			{ "QOBUZ", "Qobuz" },
			{ "TUNEIN", "TuneIn" },
			{ "EXTERNAL", "Inputs" }
		};

		string MigrateSelectedTile(string aSetting)
		{
			// Load the selected tile from the settings content JSON.
			if (!string.IsNullOrEmpty(aSetting))
			{
				Dictionary<string, object> kazooSettings = DeserializeToDictionary(aSetting);
				// The as-cast works because DeserializeToDictionary has already turned the nested
				// JObject into a Dictionary; e.g.
				// {"Settings.MainTab":{"CurrentSourceType":"RADIO"}} gives "Radio". A missing key
				// throws, and Get keeps the current tile.
				var mainTab = kazooSettings["Settings.MainTab"] as IDictionary<string, object>;
				var selected = mainTab["CurrentSourceType"].ToString();
				return ksourceTileLookup[selected];
			}
			else
			{
				return iAppSettings.SelectedTile;
			}
		}

		DateTime MigrateNextRegistrationContact(string aSetting)
		{
			if (!string.IsNullOrEmpty(aSetting))
			{
				// Only text in the "r" (RFC 1123) pattern parses; anything else throws, and Get
				// keeps the current date.
				return DateTime.ParseExact(
					aSetting,
					"r",
					CultureInfo.InvariantCulture);
			}
			else
			{
				return iAppSettings.NextRegistrationContactDate;
			}
		}

		EAutoLock MigrateAutoLockSetting(string aSetting)
		{
			switch (aSetting)
			{
				case "Always":
					return EAutoLock.Always;
				case "Never":
					return EAutoLock.Never;
				// The legacy name WhenCharging maps to WhileCharging; any other text keeps the
				// current value.
				case "WhenCharging":
					return EAutoLock.WhileCharging;
				default:
					return iAppSettings.AutoLock;
			}
		}

		SelectedMediaServerSetting MigrateMediaServerSetting(string aSetting)
		{
			// Expects a List root with exactly two Entry elements, the id and then the name. Any
			// other count keeps the current server, and malformed XML throws to Get.
			var doc = XDocument.Parse(aSetting);
			var list = doc.Element("List");
			var entries = list.Elements("Entry");

			if (entries.Count() == 2)
			{
				return new SelectedMediaServerSetting
				{
					Id = entries.ElementAt(0).Value,
					Name = entries.ElementAt(1).Value
				};
			}
			else
			{
				return iAppSettings.SelectedMediaServer;
			}
		}

		internal Tuple<string, string> SplitName(string aName)
		{
			if (!string.IsNullOrEmpty(aName))
			{
				// The last space-separated part becomes the surname and the rest, rejoined, the
				// forename. A single word becomes the forename with an empty surname; null or
				// empty gives two empty strings.
				var nameParts = aName.Split(' ');
				if (nameParts.Count() > 1)
				{
					var forename = string.Join(" ", nameParts.Take(nameParts.Count() - 1));
					var surname = nameParts.Last();

					return new Tuple<string, string>(forename, surname);
				}
				else
				{
					return new Tuple<string, string>(aName, string.Empty);
				}
			}

			return new Tuple<string, string>(string.Empty, string.Empty);
		}
		
		// JObject is not used to prevent the need for converters, we use Dictionary<string, object> instead
		// https://stackoverflow.com/questions/19140649/jsonconvert-deserializeobject-to-dictionarystring-object-returns-newtonsoft-js
		Dictionary<string, object> DeserializeToDictionary(string aJson)
		{
			var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(aJson);
			var values2 = new Dictionary<string, object>();
			// Only object values are converted, each reserialised and parsed recursively; arrays
			// and primitives stay as Json.NET returned them.
			foreach (KeyValuePair<string, object> d in values)
			{
				// if this value is another Dictionary, add that instead
				if (d.Value is JObject)
				{
					values2.Add(d.Key, DeserializeToDictionary(d.Value.ToString()));
				}
				else
				{
					values2.Add(d.Key, d.Value);
				}
			}
			return values2;
		}

		/// <summary>
		/// Returns the parsed value only when the key is present and aParse does not throw.
		/// Otherwise it returns aDefault, logging any parse failure with the key and the raw value.
		/// </summary>
		T Get<T>(IDictionary<string, string> aOptions, string aKey, T aDefault, Func<string, T> aParse)
		{
			if (aOptions.ContainsKey(aKey))
			{
				try
				{
					return aParse(aOptions[aKey]);
				}
				catch (Exception e)
				{
					iLog.Write(string.Format("Failed to parse setting: {0}:{1}", aKey, aOptions[aKey]), e);
				}
			}
			
			return aDefault;
		}
	}
}
