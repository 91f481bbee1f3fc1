using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Volkano services. Subclasses set the values before the subscribe completes.
    /// </summary>
    public abstract class ServiceVolkano : Service
    {
        protected ServiceVolkano(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
        }

        public string MacAddress { get; protected set; } = string.Empty;
        public string ProductId { get; protected set; } = string.Empty;
        public string SoftwareVersion { get; protected set; } = string.Empty;

        public abstract Task BootToFallback();
        public abstract Task BootToMain();

        public override IProxy OnCreate(IDevice aDevice) => new ProxyVolkano(this, aDevice);
    }
}
