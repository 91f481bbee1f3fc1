/*
 * Store action recording the progress of an update started by DeviceUpdateManager: Updating when
 * it starts, then the final status.
 */
using Redux;
 
namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceSetUpdateWorkerStatus : IAction
    {
        public UpdatableDeviceSetUpdateWorkerStatus(string macAddress, EUpdateWorkerStatus updateWorkerStatus)
        {
            this.MacAddress = macAddress;
            this.UpdateWorkerStatus = updateWorkerStatus;
        }

        public string MacAddress { get; private set; }

        public EUpdateWorkerStatus UpdateWorkerStatus { get; private set; }
    }
}
