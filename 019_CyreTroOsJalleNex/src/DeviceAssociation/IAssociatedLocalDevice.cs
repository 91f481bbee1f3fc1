using CyreTro.Os.App;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    /// <summary>
    /// A device seen on the local network, on the cloud account's list, or both, with its
    /// association state.
    /// </summary>
    public interface IAssociatedLocalDevice
    {
        string ProductId { get; }
        string ModelName { get; }
        IWatchable<ECloudAssociationState> AssociationState { get; }
    }
}
