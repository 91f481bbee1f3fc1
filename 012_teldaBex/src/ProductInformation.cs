/*
 * Immutable product details read from a device, built differently for main and fallback modes.
 * FromDevice picks the builder by IsMain. MergeExistingWithDevice combines earlier details with a
 * new read: it keeps existing identity fields unless they are null or empty, and always takes
 * room, name and software version from the new read. Empty has every field set to an empty string.
 */
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex
{
	internal class ProductInformation : IProductInformation
	{

        /// <summary>
        /// Used when the volkano proxy is missing in main mode.
        /// </summary>
        internal const string kUnknown = "Unknown";

		/// <summary>
		/// Private; instances come only from the static builders and Empty.
		/// </summary>
		private ProductInformation(string macAddress, string udn, string room, string name, string model, string productId, string productImage, string softwareVersion)
		{
			Udn = udn;
			Room = room;
			Name = name;
			Model = model;
			ProductId = productId;
			MacAddress = macAddress;
			ProductImage = productImage;
			SoftwareVersion = softwareVersion;
		}

		public string Udn { get; }
        public string Room { get; }
        public string Name { get; }
        public string Model { get; }
        public string ProductId { get; }
        public string MacAddress { get; }
        public string ProductImage { get; }
        public string SoftwareVersion { get; }

        /// <summary>
        /// Any device not in main mode goes to the fallback builder, which asserts that it is
        /// fallback.
        /// </summary>
        public static IProductInformation FromDevice(IVolkanoDevice device)
        {
            if (device.IsMain)
            {
                return CreateFromMain(device);
            }
            else
            {
                return CreateFromFallback(device);
            }
        }

        public static IProductInformation Empty { get; }
            = new ProductInformation(string.Empty, string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty);
 
        /// <summary>
        /// For example, an existing Model "X" with a new empty Model keeps "X", while an existing
        /// Name "A" with a new empty Name yields an empty name.
        /// </summary>
        public static IProductInformation MergeExistingWithDevice(IProductInformation existing, IVolkanoDevice device)
        {

            var newInfo = FromDevice(device);

            // for most of the details if we have them we want to keep them as the app may have had no device in the main partition to
            // pull the details from
            var udn = ChooseNewIfExistingIsBlank(existing.Udn, newInfo.Udn);
            var macAddress = ChooseNewIfExistingIsBlank(existing.MacAddress, newInfo.MacAddress);
            var model = ChooseNewIfExistingIsBlank(existing.Model, newInfo.Model);
            var productId = ChooseNewIfExistingIsBlank(existing.ProductId, newInfo.ProductId);
            var imageUri =  ChooseNewIfExistingIsBlank(existing.ProductImage, newInfo.ProductImage);

            // for these options we want to use the proper ones if we can
            var room = newInfo.Room;
            var name = newInfo.Name;
            var softwareVersion = newInfo.SoftwareVersion;

            return new ProductInformation(macAddress, udn, room, name, model, productId, imageUri, softwareVersion);
        }

        private static string ChooseNewIfExistingIsBlank(string existingValue, string newValue)
            => string.IsNullOrEmpty(existingValue) ? newValue : existingValue;

        private static IProductInformation CreateFromMain(IVolkanoDevice device)
        {
            Do.Assert(device.IsMain, "Device is not main. Can't create product information.");

            // Only these three fall back to kUnknown; the other fields come from the product
            // proxy.
            var macAddress = device.ProxyVolkano?.MacAddress ?? kUnknown;
            var productId = device.ProxyVolkano?.ProductId ?? kUnknown;
            var softwareVersion = device.ProxyVolkano?.SoftwareVersion ?? kUnknown;

            return new ProductInformation(macAddress, device.Udn, device.ProxyProduct.Room.Value, 
                device.ProxyProduct.Name.Value, device.ProxyProduct.ModelName, productId, 
                device.ProxyProduct.ProductImageUri, softwareVersion);
        }

        private static IProductInformation CreateFromFallback(IVolkanoDevice device)
        {
            Do.Assert(device.IsFallback, "Device is not fallback. Can't create product information");

            // Fallback mode puts the MAC address in Room and leaves name, model and image empty.
            // Merging therefore keeps model and image from an earlier main-mode read.
            return new ProductInformation(device.ProxyVolkano.MacAddress, device.Udn, device.ProxyVolkano.MacAddress,
                string.Empty, string.Empty, device.ProxyVolkano.ProductId, string.Empty, device.ProxyVolkano.SoftwareVersion);
        }
	}
}
