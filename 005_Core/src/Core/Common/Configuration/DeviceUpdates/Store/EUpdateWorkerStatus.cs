/*
 * Lists the states of a device's update worker; Idle is the value DeviceState fills in when the
 * field is missing from JSON.
 */
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Support;
using teldaBex.DeviceUpdates;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public enum EUpdateWorkerStatus
    {
        Idle,
        Updating,
        Timeout,
        Failed,
        Success
    }
}
