/*
 * A string setting whose length limits come from the service's metadata for its key. StringBounds
 * is a mutable bounds object defaulting to 0 through Int32.MaxValue and is published through
 * LengthBounds. On a new proxy the value finds its own key among all keys, publishes the reboot
 * flag and the bounds, and caches the bounds for Validate.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    internal class StringBounds : IStringBounds
    {
        /// <summary>
        /// These defaults only seed the initial watchable; Validate uses currentBounds, which stays
        /// null until metadata loads.
        /// </summary>
        public int MinLength { get; set; } = 0;
        public int MaxLength { get; set; } = Int32.MaxValue;

        public StringBounds()
        {}
    }
    
    internal class StringConfigurationValue : ConfigurationValueBase<string>, IStringConfigurationValue
    {
        public StringConfigurationValue(string id, IWatchableThread thread, meldaTo.ILog log)
            : base(id, thread, log, kDefaultValue)
        {
            this.watchableBounds = new Watchable<IStringBounds>(thread, "Bounds", new StringBounds());
        }

        public IWatchable<IStringBounds> LengthBounds { get => this.watchableBounds; }

        protected override void OnProxyUpdated(IProxyConfigApp newProxy)
        {
            if (newProxy == null)
                return;

            // Runs only when GetKeys completed; a faulted or cancelled fetch leaves the bounds
            // unchanged.
            GetKeys().ContinueWith((t) =>
            {
                var values = t.Result;
                // A duplicate key makes SingleOrDefault throw; a missing key is logged and keeps
                // the earlier bounds.
                var configKeyValue = values.SingleOrDefault((x) => x.Key == SettingKey);
                if (configKeyValue == null)
                {
                    log.With("StringConfigurationValue", $"OnProxyUpdated~{SettingKey}")
                        .Write("Proxy returned no information for the given key...");
                    return;
                }

                UpdateRequiresReboot(configKeyValue.RequiresReboot);

                var bounds = new StringBounds()
                {
                    MinLength = configKeyValue.StringValueMetadata.MinLength,
                    MaxLength = configKeyValue.StringValueMetadata.MaxLength
                };
                UpdateBounds(bounds);

            }, this.CancellationToken,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Default);
        }

        protected override bool Validate(string newValue)
        {
            // Null, empty and whitespace-only text is rejected whatever the bounds, so MinLength 0
            // still does not admit "".
            if (string.IsNullOrWhiteSpace(newValue))
                return false;

            if (currentBounds == null)
                return false;

            // Length counts UTF-16 characters. Example: with bounds 1 to 32, "Living room" (11)
            // passes and a 33-character name fails.
            if (newValue.Length < currentBounds.MinLength)
                return false;

            if (newValue.Length > currentBounds.MaxLength)
                return false;

            return true;
        }

        protected override string ParseValue(string value)
        {
            // The service string is used exactly as received, null included.
            return value;
        }

        protected override bool DiffValues(string currentValue, string newValue)
        {
            return currentValue != newValue;
        }

        private void UpdateBounds(IStringBounds newBounds)
        {
            currentBounds = newBounds;
            thread.ScheduleWhenNotDisposed(disposeHandler, () => this.watchableBounds.Update(newBounds));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                watchableBounds.Dispose();

            base.Dispose(disposing);
        }

        private const string kDefaultValue = "";

        private readonly Watchable<IStringBounds> watchableBounds;
        private IStringBounds currentBounds;
    }
}
