using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Configuration.Exakt.Store;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Kazoo.Core.Redux
{
    /// <summary>
    /// App-wide store state, also restored from JSON.
    /// </summary>
    public class AppState: IAppState
    {
        public AppState()
        {
            DeviceUpdates = new DeviceUpdateState();
            Exakt = new ExaktState();
        }

        [JsonConstructor]
        public AppState(DeviceUpdateState deviceUpdates, ExaktState exakt)
        {
            DeviceUpdates = deviceUpdates;
            // Older saved state has no Exakt key, so it is given a fresh empty state instead of
            // null.
            Exakt = exakt ?? new ExaktState(); // If the entire key is missing return a new one; to avoid issues in migration;
        }

        /// <summary>
        /// Get-only and initialised to 1, so this is never read back from JSON.
        /// </summary>
        public virtual uint Version { get; } = 1;

        public DeviceUpdateState DeviceUpdates { get; private set; }
        public ExaktState Exakt { get; private set; }
    }
}
