/*
 * Keeps a set of per-source configuration values matched to the source XML that the product proxy
 * publishes. UpdateProxy first swaps the product proxy, which subscribes a watcher whose callback
 * UpdateSourceList parses the XML, and then swaps the config proxy, which is pushed to every
 * tracked source. sourceConfigLookup, keyed by system name, and the watchable Sources collection
 * hold the same SourceConfigurationValue objects, and the code changes them together.
 * SetSourceName and SetSourceVisibility look a source up by system name and forward the write to
 * it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using CyreTro.Os;
using CyreTro.Os.App;
using meldaTo;
using teldaBex.DeviceConfiguration.ConfigurationValues;

namespace teldaBex.DeviceConfiguration.Components
{
    internal class SourceConfiguration : IDisposable
    {
        public SourceConfiguration(IWatchableThread thread, meldaTo.ILog log)
        {
            this.log = log;
            this.thread = thread;

            sourceConfigLookup = new Dictionary<string, SourceConfigurationValue>();
            watchableSources = new WatchableUnordered<ISourceConfigurationValue>(this.thread);
        }

        public IWatchableUnordered<ISourceConfigurationValue> Sources { get => watchableSources; }

        public void UpdateProxy(IProxyProduct newProxyProduct, IProxyConfigApp newProxyConfigApp)
        {
            UpdateProxyProduct(newProxyProduct);
            UpdateProxyConfigApp(newProxyConfigApp);
        }

        public Task<bool> SetSourceName(string sourceSystemName, string newSourceName)
        {
            SourceConfigurationValue sourceConfigurationValue = null;
            // An unknown system name gives a faulted task, not false, so callers that await it see
            // an exception.
            if (!sourceConfigLookup.TryGetValue(sourceSystemName, out sourceConfigurationValue))
            {
                return Task.FromException<bool>(new Exception($"Source with the system name '{sourceSystemName}' not found."));
            }

            Do.Assert(sourceConfigurationValue != null, "SourceConfigurationValue was present but null");

            return sourceConfigurationValue.SetName(newSourceName);
        }

        public Task<bool> SetSourceVisibility(string sourceSystemName, bool isSourceVisible)
        { 
            SourceConfigurationValue sourceConfigurationValue = null;
            if (!sourceConfigLookup.TryGetValue(sourceSystemName, out sourceConfigurationValue))
            {
                return Task.FromException<bool>(new Exception($"Source with the system name '{sourceSystemName}' not found."));
            }

            Do.Assert(sourceConfigurationValue != null, "SourceConfigurationValue was present but null");

            return sourceConfigurationValue.SetVisibility(isSourceVisible);
        }

        private void UpdateProxyProduct(IProxyProduct newProxyProduct)
        {
            // The same reference counts as no change, so the existing watcher stays subscribed.
            // Passing null disposes the watcher but leaves the current source list and its values
            // in place.
            if (proxyProduct == newProxyProduct)
                return;

            proxyProduct = newProxyProduct;

            sourceXmlWatcher?.Dispose();
            sourceXmlWatcher = null;

            if (proxyProduct != null)
            {
                // The previous watcher was disposed above, so only the watcher for the current
                // product proxy feeds UpdateSourceList.
                sourceXmlWatcher = proxyProduct.SourceXml.CreateWatcher(UpdateSourceList);
            }
        }

        private void UpdateProxyConfigApp(IProxyConfigApp newProxyConfigApp)
        {
            if (proxyConfigApp == newProxyConfigApp)
                return;

            proxyConfigApp = newProxyConfigApp;
            // Existing sources are switched here. Sources created later receive the stored
            // proxyConfigApp in UpdateSourceList, so every tracked source ends up on the same
            // config proxy.
            foreach (var sourceConfigValue in sourceConfigLookup.Values)
            {
                sourceConfigValue.UpdateProxy(proxyConfigApp);
            }
        }

        private void UpdateSourceList(string sourceXml)
        {
            try
            {
                // Sources whose Type is in kFilteredSourceTypes are dropped before keying.
                // ToDictionary throws on a duplicate SystemName, which lands in the catch before
                // anything in the lookup has changed.
                var sources = ProductSource.Parse(sourceXml)
                    .Where(s => !kFilteredSourceTypes.Contains(s.Type))
                    .ToDictionary((s) => s.SystemName);
                
                foreach (var kvp in sources)
                {
                    var sourceName = kvp.Key;
                    var source = kvp.Value;
                    var sourceType = source.Type;

                    // Only unseen system names create values. An existing entry is kept as it is
                    // even if its source's Type has changed, because SourceType is set only in the
                    // constructor.
                    if (!sourceConfigLookup.ContainsKey(sourceName))
                    {
                        // New source
                        var sourceConfigValue = new SourceConfigurationValue(sourceType, sourceName, thread, log);
                        // The proxy is set before the value is published through Sources, so a
                        // non-null proxy already has its metadata load and value refresh under
                        // way.
                        sourceConfigValue.UpdateProxy(proxyConfigApp);
                        sourceConfigLookup.Add(sourceName, sourceConfigValue);
                        watchableSources.Add(sourceConfigValue);
                    }
                }

                // ToList takes a snapshot of the keys, because entries are removed inside the loop
                // and the live key collection cannot be changed while it is enumerated. Example:
                // tracked {A, B} and XML listing {B, C}: the first loop added C, this loop removes
                // A, and B is untouched.
                foreach (var sourceName in sourceConfigLookup.Keys.ToList())
                {
                    if (!sources.ContainsKey(sourceName))
                    {
                        // Source has disappeared
                        var configurableSource = sourceConfigLookup[sourceName];
                        // The value is owned by this class, so it leaves both collections and is
                        // then disposed. It is not reused if the same name comes back later; a
                        // fresh one is created instead.
                        sourceConfigLookup.Remove(sourceName);
                        watchableSources.Remove(configurableSource);
                        configurableSource.Dispose();
                    }                        
                }

                // The hook reports true after a full sync and false when parsing or syncing threw.
                // On failure, changes already made before the exception remain.
                OnSourceXmlParsed(true);
            }
            catch (Exception ex) 
            {
                log.With("SourceConfiguration", "UpdateSourceList")
                    .Write("Failed to parse SourceXML values", ex);
                OnSourceXmlParsed(false);
            }
        }

        /// <summary>
        /// The empty body lets subclasses react to each parse outcome.
        /// </summary>
        internal protected virtual void OnSourceXmlParsed(bool wasSuccess)
        { }

        #region IDisposable;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (disposing && !disposed)
            {
                disposed = true;

                // The watcher is released first, so no further XML callbacks are subscribed while
                // the collections are torn down.
                sourceXmlWatcher?.Dispose();
                sourceXmlWatcher = null;

                watchableSources.Dispose();

                foreach (var sourceValue in sourceConfigLookup.Values)
                {
                    sourceValue.Dispose();
                }
                sourceConfigLookup.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Source types excluded from configuration, matched with the default case-sensitive string
        /// comparer.
        /// </summary>
        static readonly HashSet<string> kFilteredSourceTypes = new HashSet<string>()
        {
            "Private"
        };

        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        private readonly Dictionary<string, SourceConfigurationValue> sourceConfigLookup;
        private readonly WatchableUnordered<ISourceConfigurationValue> watchableSources;

        private bool disposed;
        private IProxyProduct proxyProduct;
        private IDisposable sourceXmlWatcher;
        /// <summary>
        /// The config proxy last passed in; each SourceConfigurationValue created in
        /// UpdateSourceList receives it.
        /// </summary>
        private IProxyConfigApp proxyConfigApp;
    }
}
