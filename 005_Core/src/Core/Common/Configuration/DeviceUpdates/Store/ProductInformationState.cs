/*
 * Immutable product details for one device: UDN, product id, room and device names, model, image
 * and current firmware version. The parameterless constructor fills every field with an empty
 * string. Json.NET is pointed at the seven-argument constructor and matches JSON fields to its
 * parameters by name.
 */
using Core.Common.Support;
using Newtonsoft.Json;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class ProductInformationState
    {
        /// <summary>
        /// Uses empty strings rather than nulls, so a default instance can be read without null
        /// checks. Note that GetByDeviceUdn would match such an instance when searching for an
        /// empty UDN.
        /// </summary>
        public ProductInformationState() : this(string.Empty,
                                                string.Empty,
                                                string.Empty,
                                                string.Empty,
                                                string.Empty,
                                                string.Empty,
                                                string.Empty)
        {
            
        }
        
        [JsonConstructor]
        public ProductInformationState(
            string udn,
            string productId,
            string roomName,
            string deviceName,
            string model,
            string productImage,
            string currentFirmwareVersion)
        {
            this.Udn = udn;
            this.ProductId = productId;
            this.RoomName = roomName;
            this.DeviceName = deviceName;
            this.Model = model;
            this.ProductImage = productImage;
            this.CurrentFirmwareVersion = currentFirmwareVersion;
        }
        
        /// <summary>
        /// The properties are get-only and set only in the constructor, so an instance never
        /// changes after it is created.
        /// </summary>
        public string Udn { get; }

        public string ProductId { get; }

        public string RoomName { get; }

        public string DeviceName { get; }

        public string Model { get; }

        public string ProductImage { get; }

        public string CurrentFirmwareVersion { get; }
    }
}
