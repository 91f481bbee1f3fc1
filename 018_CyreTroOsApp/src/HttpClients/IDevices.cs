using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App.HttpClients
{
    /// <summary>
    /// The cloud account's devices: list them, or unlink one by its serial number.
    /// </summary>
    public interface IDevices
    {
        Task<ICollection<AssociatedDevice>> GetAsync(CancellationToken cancellationToken);
        Task DeleteDevicesAsync(Category2 category, string serialNumber);
    }
}
