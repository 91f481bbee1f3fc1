using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Product service. It holds the product's state itself and applies every set at
    /// once, on the network thread, with no device round trip. The mock network drives it through
    /// Execute.
    /// </summary>
    public sealed class ServiceProductMock : ServiceProduct
    {
        public ServiceProductMock(IInjectorDevice aDevice, string aRoom, string aName, string aSourceXml, string aAttributes,
            string aManufacturerName, string aModelName, string aProductId, string aProductImageUri, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            Attributes = aAttributes;
            ManufacturerName = aManufacturerName;
            ModelName = aModelName;
            ProductId = aProductId;
            ProductImageUri = aProductImageUri;
            Start(() =>
            {
                room.Update(aRoom);
                name.Update(aName);
                UpdateSourceXml(aSourceXml);
            });
        }

        public override Task SetStandby(bool aValue) => Start(() => standby.Update(aValue));

        /// <summary>
        /// An index past the end of Sources faults the task and leaves the source as it was.
        /// </summary>
        public override Task SetSourceIndex(uint aValue) => Start(() =>
        {
            if (aValue >= Sources.Value.Count())
            {
                throw new ArgumentOutOfRangeException(nameof(aValue), aValue, "No such source");
            }
            sourceIndex.Update(aValue);
        });

        /// <summary>
        /// Words: standby &lt;bool&gt;, source &lt;index&gt;, room &lt;name&gt;, name &lt;name&gt;,
        /// sourcexml &lt;xml&gt;. A name or the XML is the rest of the words joined by single
        /// spaces. An unknown word throws NotSupportedException; a set that fails faults its task,
        /// as the proxy's would.
        /// </summary>
        public override void Execute(IEnumerable<string> aCommand)
        {
            string[] words = aCommand.ToArray();
            string value = string.Join(" ", words.Skip(1));
            switch (words[0].ToLowerInvariant())
            {
                case "standby":
                    SetStandby(bool.Parse(value));
                    break;
                case "source":
                    SetSourceIndex(uint.Parse(value));
                    break;
                case "room":
                    Start(() => room.Update(value));
                    break;
                case "name":
                    Start(() => name.Update(value));
                    break;
                case "sourcexml":
                    Start(() => UpdateSourceXml(value));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
