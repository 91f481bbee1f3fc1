/*
 * Keeps a product's identity and state for its proxies. Room, name, standby and source index are
 * protected watchables that subclasses update directly. The source XML and the sources parsed from
 * it change only through UpdateSourceXml, which keeps the two in step. The fixed identity strings
 * start empty and are set by subclasses.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the Product services. It holds the watchables its proxies report; subclasses set
    /// the fixed values before the subscribe completes and update the watchables on the network
    /// thread.
    /// </summary>
    public abstract class ServiceProduct : Service
    {
        /// <summary>
        /// Subclasses update these four directly.
        /// </summary>
        protected readonly Watchable<string> room;
        protected readonly Watchable<string> name;
        protected readonly Watchable<bool> standby;
        protected readonly Watchable<uint> sourceIndex;
        /// <summary>
        /// The XML and the sources are private, so they can change only together, through
        /// UpdateSourceXml.
        /// </summary>
        private readonly Watchable<string> iSourceXml;
        private readonly Watchable<IEnumerable<IProductSource>> iSources;

        protected ServiceProduct(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            room = new Watchable<string>(aDevice.Network, "Room", string.Empty);
            name = new Watchable<string>(aDevice.Network, "Name", string.Empty);
            standby = new Watchable<bool>(aDevice.Network, "Standby", false);
            sourceIndex = new Watchable<uint>(aDevice.Network, "SourceIndex", 0);
            iSourceXml = new Watchable<string>(aDevice.Network, "SourceXml", string.Empty);
            // Holds no sources until the first XML parses.
            iSources = new Watchable<IEnumerable<IProductSource>>(aDevice.Network, "Sources", new IProductSource[0]);
        }

        /// <summary>
        /// Empty until a subclass sets it; subclasses never leave it null.
        /// </summary>
        public string Attributes { get; protected set; } = string.Empty;
        public string ManufacturerName { get; protected set; } = string.Empty;
        public string ModelName { get; protected set; } = string.Empty;
        public string ProductId { get; protected set; } = string.Empty;
        public string ProductImageUri { get; protected set; } = string.Empty;
        public IWatchable<string> Room => room;
        public IWatchable<string> Name => name;
        public IWatchable<bool> Standby => standby;
        public IWatchable<uint> SourceIndex => sourceIndex;
        public IWatchable<string> SourceXml => iSourceXml;
        public IWatchable<IEnumerable<IProductSource>> Sources => iSources;

        public abstract Task SetStandby(bool aValue);
        public abstract Task SetSourceIndex(uint aValue);

        /// <summary>
        /// Each device gets a ProxyProduct that reads from this service.
        /// </summary>
        public override IProxy OnCreate(IDevice aDevice) => new ProxyProduct(this, aDevice);

        /// <summary>
        /// Parses the XML first, so XML that does not parse throws and changes nothing. Runs on
        /// the network thread.
        /// </summary>
        protected void UpdateSourceXml(string aXml)
        {
            IEnumerable<IProductSource> sources = ProductSource.Parse(aXml);
            // The XML is updated before the sources parsed from it.
            iSourceXml.Update(aXml);
            iSources.Update(sources);
        }

        /// <summary>
        /// The base is disposed first, then each watchable.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            room.Dispose();
            name.Dispose();
            standby.Dispose();
            sourceIndex.Dispose();
            iSourceXml.Dispose();
            iSources.Dispose();
        }
    }
}
