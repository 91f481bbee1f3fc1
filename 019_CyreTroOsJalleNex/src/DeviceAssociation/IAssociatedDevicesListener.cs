using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    /// <summary>
    /// Keeps the cloud account's device list; CheckNow asks for it again at once.
    /// </summary>
    public interface IAssociatedDevicesListener
    {
        IWatchable<IEnumerable<IAssociatedDevice>> Devices { get; }
        void CheckNow();
    }
}
