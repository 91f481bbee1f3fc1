using System.Threading.Tasks;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    /// <summary>
    /// A device the cloud account lists as linked to it.
    /// </summary>
    public interface IAssociatedDevice
    {
        string Id { get; }
        string SerialNumber { get; }
        string Name { get; }
        string ModelName { get; }
        string ManufacturerName { get; }
        string ProductImageUri { get; }
        /// <summary>
        /// Unlinks the device from the account.
        /// </summary>
        Task Disassociate();
    }
}
