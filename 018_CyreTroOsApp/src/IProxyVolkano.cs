using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Volkano service: the values that identify the device, which do not
    /// change while it runs, and rebooting it into its main or fallback image.
    /// </summary>
    public interface IProxyVolkano : IProxy
    {
        string MacAddress { get; }
        string ProductId { get; }
        string SoftwareVersion { get; }
        Task BootToFallback();
        Task BootToMain();
    }
}
