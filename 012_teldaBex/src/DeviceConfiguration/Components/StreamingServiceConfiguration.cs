/*
 * Keeps a watchable set of streaming-service configuration values in step with the config keys a
 * device exposes. The constructor turns each supported service id into a config key such as
 * "foobarEnabled". When UpdateProxy receives a new non-null proxy, it requests the proxy's keys
 * off-thread. On the watchable thread, UpdateServiceList then drops retained values whose keys are
 * gone, adds values for newly present supported keys, and hands the current proxy to every
 * retained value. SetServiceEnabled forwards to the matching value. Dispose cancels pending key
 * requests and disposes every value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Net.ControlPoint;

namespace teldaBex.DeviceConfiguration.Components
{
    internal class StreamingServiceConfiguration : IStreamingServiceConfiguration, IDisposable
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Maps each generated config key back to the service id it came from.
        /// </summary>
        private readonly Dictionary<string, string> streamingServiceIdLookup;
        /// <summary>
        /// Retained configuration values, keyed by config key; holds the same values as
        /// watchableStreamingServices.
        /// </summary>
        private readonly Dictionary<string, StreamingServiceConfigurationValue> serviceConfigLookup;
        private readonly WatchableUnordered<IStreamingServiceConfigurationValue> watchableStreamingServices;

        /// <summary>
        /// Checked inside scheduled work so that a key reply arriving after Dispose does not touch
        /// disposed state.
        /// </summary>
        private bool disposed;
        private IProxyConfigApp proxyConfigApp;

        public StreamingServiceConfiguration(ILog log, IWatchableThread thread, IEnumerable<string> supportedServiceIds)
        {
            this.log = log;
            this.thread = thread;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.serviceConfigLookup = new Dictionary<string, StreamingServiceConfigurationValue>();
            this.watchableStreamingServices = new WatchableUnordered<IStreamingServiceConfigurationValue>(this.thread);

            // Generate the MediaProvider config setting keys from service ids.
            this.streamingServiceIdLookup = this.GenerateStreamingServiceIdLookup(supportedServiceIds);
        }

        public IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices
        {
            get { return this.watchableStreamingServices; }
        }

        public void UpdateProxy(IProxyConfigApp newProxy)
        {
            // Check if proxy hasn't changed.
            if (this.proxyConfigApp == newProxy)
            {
                return;
            }

            // Stored before the request, so UpdateServiceList hands out whichever proxy is current
            // when the reply is handled, not necessarily the one that produced the keys. A null
            // proxy is stored but leaves existing values on their previous proxy.
            this.proxyConfigApp = newProxy;

            // Only do something with the new proxy if it isn't null.
            if (this.proxyConfigApp != null)
            {
                // A faulted request is only logged and leaves the list unchanged. Passing the
                // token means a Dispose before the reply cancels the continuation, and the
                // disposed check inside Schedule covers replies already in flight.
                this.proxyConfigApp.GetKeys()
                                   .ContinueWith(
                                       t =>
                                       {
                                           if (t.IsFaulted)
                                           {
                                               this.log.With(nameof(StreamingServiceConfiguration), nameof(this.UpdateProxy))
                                                   .Write("Failed to get keys from service.", t.Exception.GetBaseException());
                                           }
                                           else
                                           {
                                               this.thread.Schedule(
                                                   () =>
                                                   {
                                                       if (!this.disposed)
                                                       {
                                                           this.UpdateServiceList(t.Result);
                                                       }
                                                   });
                                           }
                                       },
                                       this.cancellationTokenSource.Token,
                                       TaskContinuationOptions.NotOnCanceled,
                                       TaskScheduler.Default);
            }
        }

        /// <summary>
        /// A service that is not retained yields a faulted task instead of a synchronous exception,
        /// so callers see the error when they await.
        /// </summary>
        public Task<bool> SetServiceEnabled(string serviceId, bool isEnabled)
        {
            if (!this.serviceConfigLookup.TryGetValue(serviceId, out var configValue))
            {
                return Task.FromException<bool>(new Exception($"The service with id '{serviceId}' is not found."));
            }

            Do.Assert(configValue != null, "ServiceId was present but the config value was null.");
            return configValue.SetEnabled(isEnabled);
        }

        /// <summary>
        /// Example: "Foo.Bar-Baz" is sanitized to "foobarbaz" and stored under key
        /// "foobarbazEnabled". Dictionary.Add throws ArgumentException if two ids sanitize to the
        /// same key, such as "a-b" and "ab".
        /// </summary>
        private Dictionary<string, string> GenerateStreamingServiceIdLookup(IEnumerable<string> supportedServiceIds)
        {
            var serviceLookup = new Dictionary<string, string>();

            foreach (var serviceId in supportedServiceIds)
            {
                var sanitizedId = this.SanitizeStreamingServiceId(serviceId);
                var configKey = $"{sanitizedId}Enabled";

                serviceLookup.Add(configKey, serviceId);
            }

            return serviceLookup;
        }

        /// <summary>
        /// The set holds every reported key that is a supported service key. Retained values whose
        /// key is missing from it are removed from the watchable and the lookup, then disposed.
        /// Supported keys not yet retained get a new EnumConfigurationValue wrapped as a service
        /// value. Every retained value then receives the current proxy. Example: retained
        /// {aEnabled, bEnabled} with reported {bEnabled, cEnabled, other} ends with {bEnabled,
        /// cEnabled}.
        /// </summary>
        private void UpdateServiceList(IEnumerable<IConfigurationKeyValue> serviceKeys)
        {
            var removedStreamingServices =
                new HashSet<string>(
                    serviceKeys.Where(x => this.streamingServiceIdLookup.Keys.Contains(x.Key))
                               .Select(x => x.Key)
                );

            // Keys are copied to a list because entries are removed from serviceConfigLookup
            // inside the loop.
            var previousKeys = new List<string>(this.serviceConfigLookup.Keys);
            foreach (var previousKey in previousKeys)
            {
                // Check if the streaming service no longer exists.
                if (!removedStreamingServices.Contains(previousKey))
                {
                    var serviceConfigValue = this.serviceConfigLookup[previousKey];
                    this.watchableStreamingServices.Remove(serviceConfigValue);
                    this.serviceConfigLookup.Remove(previousKey);
                    serviceConfigValue.Dispose();
                    continue;
                }
            }

            var newStreamingServices =
                serviceKeys.Where(x => this.streamingServiceIdLookup.Keys.Contains(x.Key));

            foreach (var streamingService in newStreamingServices)
            {
                var key = streamingService.Key;

                // This lookup cannot miss because newStreamingServices is filtered to keys present
                // in streamingServiceIdLookup.
                var serviceId = this.streamingServiceIdLookup[key];

                // Check if service is currently retained.
                if (!this.serviceConfigLookup.ContainsKey(key))
                {
                    var enumConfigValue = new EnumConfigurationValue(key, this.thread, this.log);
                    var serviceConfigValue = new StreamingServiceConfigurationValue(serviceId, enumConfigValue);

                    this.serviceConfigLookup.Add(key, serviceConfigValue);
                    this.watchableStreamingServices.Add(serviceConfigValue);
                }
            }

            // Runs for existing and new values alike, so retained values also pick up a replaced
            // proxy.
            foreach (var value in this.serviceConfigLookup.Values)
            {
                value.UpdateProxy(this.proxyConfigApp);
            }
        }

        /// <summary>
        /// Drops '-' and '.' and lowercases the rest invariantly, so "My-Service.X" becomes
        /// "myservicex".
        /// </summary>
        private string SanitizeStreamingServiceId(string serviceId)
        {
            var builder = new StringBuilder();

            foreach (var c in serviceId)
            {
                switch (c)
                {
                    case '-':
                    case '.':
                        // Remove dashes & dots.
                        continue;
                    default:
                        var loweredChar = Char.ToLowerInvariant(c);
                        builder.Append(loweredChar);
                        break;
                }
            }
            return builder.ToString();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by disposed, so a second call does nothing. Values are disposed after the
        /// watchable, and the lookup is then cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                this.disposed = true;

                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.watchableStreamingServices.Dispose();

                foreach (var value in this.serviceConfigLookup.Values)
                {
                    value.Dispose();
                }

                this.serviceConfigLookup.Clear();
            }
        }
    }
}
