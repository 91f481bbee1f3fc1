/*
 * Keeps settings in an in-memory dictionary persisted as a JSON file. Each write reserializes the
 * whole dictionary under a lock, marks it dirty and signals a moderator that was built with Flush
 * as its callback. Flush then writes the latest snapshot to the file. Reads convert stored values,
 * which after loading may be longs or JTokens, to the requested type.
 */
using System;
using System.Collections.Generic;

using CyreTro.Xen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace evtaFen
{
	public class Settings: ISettings, IDisposable
	{
		internal const uint kModeratorTimeoutMilliseconds = 250;
		private const string kDefaultSettingsFilename = "settings.json";
		private const string kDefaultSettingsFolder = "";

		private IDictionary<string, object> iSettings;
        private String iJsonOutput;
        private ILog iLog;

        private IFileSystem iFileSystem;
        private IFile iFile;

        private object iSettingsLock;

        private IModerator iModerator;
        private bool iDirty;

		/// <summary>
		/// Runs the async file creation on the thread pool and blocks on it, so Load always has a
		/// file; creation failures surface from Result as an AggregateException.
		/// </summary>
		public Settings(IFileSystem aFileSystem, ILog aLog, uint flushTimeout = kModeratorTimeoutMilliseconds)
		{
            Init(aFileSystem, aLog, flushTimeout);
            iFile = Task.Run(() => CreateSettingsFile(kDefaultSettingsFolder, kDefaultSettingsFilename)).Result;
			Load();
        }
		
		public Settings(IFileSystem aFileSystem, ILog aLog, string aFolder, string aFile, uint flushTimeout = kModeratorTimeoutMilliseconds)
		{
            Init(aFileSystem, aLog, flushTimeout);
            iFile = Task.Run(() => CreateSettingsFile(aFolder, aFile)).Result;
			Load();
		}

		public Settings(IFileSystem aFileSystem, ILog aLog, IFile aFile, uint flushTimeout = kModeratorTimeoutMilliseconds)
		{
            Init(aFileSystem, aLog, flushTimeout);
            iFile = aFile;
            Load();
		}

        /// <summary>
        /// Must run before Load, which needs the lock, log and dictionary; the empty dictionary
        /// keeps reads returning defaults if loading fails.
        /// </summary>
        private void Init(IFileSystem aFileSystem, ILog aLog, uint flushTimeout)
        {
            iFileSystem = aFileSystem;
            iLog = aLog;
            iSettingsLock = new object();
            iSettings = new Dictionary<string, object>();
            iModerator = new ModeratorWaitUntilQuiet(flushTimeout, Flush);
        }

        public T GetValueOrDefault<T>(string aKey, T aDefault)
		{
            lock (iSettingsLock)
            {
                if (iSettings.ContainsKey(aKey))
                {
                    object value = iSettings[aKey];

                    // Conversion order is exact type, then JToken deserialization, then
                    // Convert.ChangeType, then enum conversion; the default comes back only when
                    // the enum step throws ArgumentException.
                    if (value is T)
                    {
                        return (T)value;
                    }

                    if (value is JToken)
                    {
                        return ((JToken)value).ToObject<T>();
                    }

                    try
                    {
                        // A number loaded from JSON is held as a long, so reading 5 as int comes
                        // through here; FormatException or OverflowException is not caught and
                        // reaches the caller.
                        return (T)Convert.ChangeType(value, typeof(T));
                    }
                    catch (InvalidCastException)
                    {
                        try
                        {
                            // ChangeType to an enum throws InvalidCastException, so a stored long
                            // 2 read as an enum becomes its member with value 2; a non-enum T
                            // throws ArgumentException here.
                            return (T)Enum.ToObject(typeof(T), value);
                        }
                        catch (ArgumentException)
                        {
                            return aDefault;
                        }
                    }
                }
                else
                    return aDefault;
            }
        }

        public void AddOrUpdateValue<T>(string aKey, T aValue)
        {
            lock (iSettingsLock)
            {
                // Save locks the same object again, which Monitor reentrancy allows.
                iSettings[aKey] = aValue;
                Save();
            }
        }
        
		public String ToJson
		{
			get
			{
                lock (iSettingsLock)
                {
                    return iJsonOutput;
                }
			}
		}

		internal void Load()
		{
			String fileText = null;

            // synchronise on file object to avoid clash with thread
            // that may be writing to file
            lock (iFile)
            {
                try
                {
                    fileText = Task.Run(() => iFile.ReadAllTextAsync()).Result;
                }
                catch (AggregateException ae)
                {
                    // Marking every inner exception handled means nothing is rethrown; fileText
                    // stays null and the current dictionary is kept.
                    ae.Handle(e => true);
                    iLog.Write("Settings failed to load:", ae.GetBaseException());
                }
            }

            if (fileText != null)
            {
                lock (iSettingsLock)
                {
                    try
                    {
                        iJsonOutput = fileText;
                        if (iJsonOutput != String.Empty)
                        {
                            // The same type-name handling and converters as Save, so saved values
                            // round-trip.
                            var convertersSetting = new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.Objects,
                                Converters = GetConverters()
                            };
                            iSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(iJsonOutput, convertersSetting);
                        }
                        else
                            iSettings = new Dictionary<string, object>();
                    }
                    catch (JsonException e)
                    {
                        // On failure iJsonOutput already holds the unparsed text while iSettings
                        // keeps its previous contents.
                        iLog.Write("Settings failed to deserialize:", e);
                    }
                }
            }
		}

        private void Save()
        {
            lock (iSettingsLock)
            {
                try
                {
                    var convertersSetting = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Objects,
                        Formatting = Formatting.Indented,
                        Converters = GetConverters()
                    };
                    iJsonOutput = JsonConvert.SerializeObject(iSettings, convertersSetting);
                    // iDirty is what tells Flush there is something to write; a signal without it
                    // leads to no write.
                    iDirty = true;
                    iModerator.Signal();
                }
                catch (JsonException e)
                {
                    iLog.Write("Settings failed to serialize:" + e);
                }
            }
        }

        public void Flush()
        {
            String jsonToFlush = String.Empty;
            bool actuallyFlush = false;

            lock (iSettingsLock)
            {
                // Snapshot and clear the flag under the settings lock, then write outside it so
                // reads and writes are not held up by file I/O.
                jsonToFlush = iJsonOutput;
                actuallyFlush = iDirty;
                iDirty = false;
            }

            // Calls with nothing changed since the last flush do no I/O.
            if (actuallyFlush)
            {
                try
                {
                    lock (iFile)
                    {
                        Task.Run(() => iFile.WriteAllTextAsync(jsonToFlush)).Wait();
                    }
                }
                catch (AggregateException ae)
                {
                    // The dirty flag is already cleared, so a failed write is retried only after a
                    // later Save sets it again.
                    ae.Handle(e => true);
                    iLog.Write("Settings failed to write to file:", ae.GetBaseException());
                }
            }
        }

        /// <summary>
        /// Override to add converters for both Load and Save; Load runs from the base constructor,
        /// so an override runs before the derived constructor body.
        /// </summary>
        public virtual JsonConverter[] GetConverters()
        {
            return new JsonConverter[] { };
        }

        private async Task<IFile> CreateSettingsFile(string aFolderName, string aFilename)
        {
            // Opens or creates each folder segment in turn, so "a/b" with '/' as separator gives
            // folder b inside a; an empty folder name puts the file at the storage root.
            IFolder currentFolder = await iFileSystem.CreateLocalApplicationStorage();

            if (!String.IsNullOrEmpty(aFolderName))
            {
                foreach (var pathSegment in aFolderName.Split(iFileSystem.DirectorySeparator))
                {
                    currentFolder = await currentFolder.CreateFolderAsync(pathSegment, EFileSystemCollisionOption.OpenIfExists);
                }
            }

            return await currentFolder.CreateFileAsync(aFilename, EFileSystemCollisionOption.OpenIfExists);
        }

        public void Dispose()
        {
            // Flushing first writes any change still marked dirty before the moderator is
            // disposed.
            Flush();
            iModerator.Dispose();
        }
    }
}
