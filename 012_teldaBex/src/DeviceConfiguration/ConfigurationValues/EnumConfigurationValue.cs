/*
 * An integer setting whose legal values come from the service's enum metadata for its key. On a
 * new proxy it fetches all keys and finds its own, then publishes the reboot flag and builds a
 * value-to-label map. That map is cached for Validate and published through AllowedValues. Until
 * metadata arrives the cached map is null, so every commit fails validation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    internal class EnumConfigurationValue : ConfigurationValueBase<int>, IEnumConfigurationValue
    {
        public EnumConfigurationValue(string id, IWatchableThread thread, meldaTo.ILog log)
            : base(id, thread, log, kDefaultValue)
        {
            this.watchableAllowedValues = new Watchable<IReadOnlyDictionary<int, string>>(thread, "AllowedValues", new Dictionary<int, string>());
        }

        public IWatchable<IReadOnlyDictionary<int, string>> AllowedValues { get => this.watchableAllowedValues; }

        protected override void OnProxyUpdated(IProxyConfigApp newProxy)
        {
            if (newProxy == null)
                return;

            // Runs only when GetKeys completed; a faulted or cancelled fetch leaves the allowed
            // values and reboot flag unchanged.
            GetKeys().ContinueWith((t) =>
            {
                var values = t.Result;
                // SingleOrDefault throws if the key appears more than once. A missing key is
                // logged and leaves the earlier metadata in force.
                var configKeyValue = values.SingleOrDefault((x) => x.Key == SettingKey);
                if (configKeyValue == null)
                {
                    log.With("EnumConfigurationValue", $"OnProxyUpdated~{SettingKey}")
                        .Write("Proxy returned no information for the given key...");
                    return;
                }

                UpdateRequiresReboot(configKeyValue.RequiresReboot);

                var allowedValues = GenerateAllowedValues(configKeyValue.EnumValueMetadata);
                UpdateAllowedValues(allowedValues);

            }, this.CancellationToken,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Default);
        }

        protected override bool Validate(int newValue)
        {
            // Null until the first metadata load finishes, so commits before then are invalid.
            if (currentAllowedValues == null)
                return false;

            return currentAllowedValues.ContainsKey(newValue);
        }

        protected override int ParseValue(string value)
        {
            // If an error occurs, defualt the value to 0.
            int result = kDefaultValue;

            // Null or empty gives 0 without a log entry. Non-numeric text such as "abc" is logged
            // and also gives 0, because TryParse sets result to 0 on failure.
            if (!String.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out result))
                {
                    log.With("EnumConfigurationValue", "ParseValue")
                        .Write($"Failed to parse '{value}' into an integer");
                }
            }
            
            return result;
        }

        protected override bool DiffValues(int currentValue, int newValue)
        {
            return currentValue != newValue;
        }

        private IReadOnlyDictionary<int, string> GenerateAllowedValues(IEnumValueMetadata enumMetadata)
        {
            var allowedValues = new Dictionary<int, string>();
            var values = enumMetadata.Values;
            // Exactly the set {0, 1}, in either order, is labelled "Disabled" and "Enabled". Any
            // other set, such as {0, 1, 2}, is labelled "Option: 0", "Option: 1", "Option: 2". A
            // repeated value makes Add throw.
            if (values.Count() == 2 && values.Contains(0) && values.Contains(1))
            {
                allowedValues.Add(0, "Disabled");
                allowedValues.Add(1, "Enabled");
            }
            else
            {
                for (var i = 0; i < values.Count(); ++i)
                {
                    var value = values.ElementAt(i);
                    var label = $"Option: {value}";
                    allowedValues.Add(value, label);
                }
            }
            return allowedValues;
        }

        private void UpdateAllowedValues(IReadOnlyDictionary<int,string> newAllowedValues)
        {
            // The map is cached at once for Validate, while the watchable update waits for the
            // thread.
            currentAllowedValues = newAllowedValues;
            thread.ScheduleWhenNotDisposed(disposeHandler, () => this.watchableAllowedValues.Update(newAllowedValues));
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes its own watchable before the base disposes the shared handler and the base
            // watchables.
            if (disposing)
                watchableAllowedValues.Dispose();

            base.Dispose(disposing);
        }

        private const int kDefaultValue = 0;
        private readonly Watchable<IReadOnlyDictionary<int, string>> watchableAllowedValues;
        private IReadOnlyDictionary<int, string> currentAllowedValues;
    }
}
