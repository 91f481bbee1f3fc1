/*
 * Store action carrying a device's descriptive details, which the reducer stores as the device's
 * product information, replacing all of them together.
 */
using Redux;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class UpdatableDeviceSetProductInformation : IAction
    {
        /// <summary>
        /// Parameter order matches the call in UpdatableDeviceStatusWatcher, with product id before
        /// UDN; the order of the assignments below does not matter.
        /// </summary>
        public UpdatableDeviceSetProductInformation(
            string macAddress,
            string productId,
            string udn,
            string roomName,
            string deviceName,
            string modelName,
            string productImage,
            string currentSoftwareVersion)
        {
            Udn = udn;
            ProductId = productId;
            MacAddress = macAddress;
            RoomName = roomName;
            DeviceName = deviceName;
            ModelName = modelName;
            ProductImage = productImage;
            CurrentSoftwareVersion = currentSoftwareVersion;
        }

        public string Udn { get; }
        public string ProductId { get; }
        public string MacAddress { get; }
        public string RoomName { get; }
        public string DeviceName { get; }
        public string ModelName { get; }
        public string ProductImage { get; }
        public string CurrentSoftwareVersion { get; }
    }
}
