/*
 * Exposes the room name as one string setting, stored under the key in kRoomNameKey, by wrapping a
 * single StringConfigurationValue built on the given thread and log. A proxy must reach the value
 * through UpdateProxy before SetRoomName can succeed, because the wrapped value rejects commits
 * without one. Disposing this object disposes that value.
 */
using System;
using System.Threading.Tasks;

using CyreTro.Os.App;
using teldaBex.DeviceConfiguration.ConfigurationValues;

namespace teldaBex.DeviceConfiguration.Components
{
    internal class RoomInformationConfiguration : IRoomInformationConfiguration, IDisposable
    {
        public RoomInformationConfiguration(IWatchableThread thread, meldaTo.ILog log)
        {
            this.log = log;
            this.thread = thread;

            roomNameConfigurationValue = new StringConfigurationValue(kRoomNameKey, this.thread, this.log);
        }

        public IStringConfigurationValue RoomName { get => roomNameConfigurationValue; }

        public void UpdateProxy(IProxyConfigApp newProxy)
        {
            roomNameConfigurationValue.UpdateProxy(newProxy);
        }

        public Task<bool> SetRoomName(string newRoomName)
        {
           // The task faults instead of returning false when there is no proxy, when the name
           // equals the cached one, or when it fails length validation. False comes only from a
           // faulted or cancelled service write.
           return roomNameConfigurationValue.CommitChange(newRoomName);
        }

        #region IDisposable;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                roomNameConfigurationValue.Dispose();
            }
        }
        #endregion;

        internal const string kRoomNameKey = "ProductRoom";
        internal const string kProductNameKey = "ProductName";

        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        private readonly StringConfigurationValue roomNameConfigurationValue;
    }
}
