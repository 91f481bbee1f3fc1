using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Cloud service, which links the device to a cloud account.
    /// </summary>
    public interface IProxyCloud : IProxy
    {
        IWatchable<bool> Connected { get; }
        IWatchable<string> AccountId { get; }
        /// <summary>
        /// An EAssociationState name.
        /// </summary>
        IWatchable<string> AssociationStatus { get; }
        /// <summary>
        /// Associates the device with the account aToken stands for, or ends the association.
        /// </summary>
        Task SetAssociated(string aToken, bool aAssociated);
    }
}
