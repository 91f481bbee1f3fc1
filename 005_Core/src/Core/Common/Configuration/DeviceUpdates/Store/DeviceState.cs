/*
 * Holds one device's record in the update store: product details, an availability flag, the result
 * of the last update check, any pending update and the update worker's status. Setters are
 * private, so values are set through the constructor. The second type is a mutable pair of device
 * id and description, and PendingUpdateState carries a sequence of them.
 */
using teldaBex.DeviceUpdates;
using Core.Common.Support;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class DeviceState
    {
        public DeviceState(
            ProductInformationState productInformation,
            bool supportsUpdating,
            bool isAvailable,
            EUpdateCheckStatus updateCheckStatus,
            PendingUpdateState pendingUpdateState,
            EUpdateWorkerStatus updateWorkerStatus)
        {
            this.ProductInformation = productInformation;
            this.IsAvailable = isAvailable;
            this.SupportsUpdating = supportsUpdating;
            this.UpdateCheckStatus = updateCheckStatus;
            this.PendingUpdateState = pendingUpdateState;
            this.UpdateWorkerStatus = updateWorkerStatus;
        }

        public bool SupportsUpdating { get; private set; }

        public bool IsAvailable { get; private set; }

        public ProductInformationState ProductInformation { get; private set; }

        /// <summary>
        /// With Populate, a PendingUpdateState field missing from the JSON is filled with the
        /// declared default, which is null.
        /// </summary>
        [DefaultValue(default(string))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public PendingUpdateState PendingUpdateState { get; private set; }

        /// <summary>
        /// A check status missing from the JSON becomes Unknown.
        /// </summary>
        [DefaultValue(EUpdateCheckStatus.Unknown)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public EUpdateCheckStatus UpdateCheckStatus { get; private set; }

        [DefaultValue(EUpdateWorkerStatus.Idle)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public EUpdateWorkerStatus UpdateWorkerStatus { get; private set; }

        /// <summary>
        /// True only when the last check reported UpdateAvailable and the device is available, so
        /// an update found for an unavailable device does not count.
        /// </summary>
        public bool IsUpdateAvailable()
        {
            return this.UpdateCheckStatus == EUpdateCheckStatus.UpdateAvailable &&
                   this.IsAvailable;
        }
    }

    public class ExaktUpdate
    {
        public string DeviceId { get; set; }

        public string Description { get; set; }

        public ExaktUpdate()
        {
            
        }
    }
}
