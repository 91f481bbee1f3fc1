using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Volkano service. A boot request is logged and completes; the mock network, not
    /// this service, decides whether the device comes back in the other image.
    /// </summary>
    public sealed class ServiceVolkanoMock : ServiceVolkano
    {
        public ServiceVolkanoMock(IInjectorDevice aDevice, string aMacAddress, string aProductId, string aSoftwareVersion, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            MacAddress = aMacAddress;
            ProductId = aProductId;
            SoftwareVersion = aSoftwareVersion;
        }

        public override Task BootToFallback() => Start(() => Write("BootToFallback " + Device.Udn));

        public override Task BootToMain() => Start(() => Write("BootToMain " + Device.Udn));

        /// <summary>
        /// Words: softwareversion &lt;version&gt;, the version the device reports from then on, as
        /// after an update. An unknown word throws NotSupportedException.
        /// </summary>
        public override void Execute(IEnumerable<string> aCommand)
        {
            string[] words = aCommand.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "softwareversion":
                    Start(() => SoftwareVersion = words[1]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
