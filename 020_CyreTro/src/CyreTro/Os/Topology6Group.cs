using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A group of a room, as a node of the room's tree. A group is a child of another when the
    /// other has a source named after it: the group plays through that source, so the room lists
    /// the child's sources in its place, and selecting one of them selects that source too.
    /// </summary>
    internal class Topology6Group : ITopologyRoot, ITopologyRegistration, IDisposable
    {
        private readonly ITopology4Group iGroup;
        private readonly IEnumerable<ITopology4Source> iSources4;
        private readonly Dictionary<ITopology4Source, Topology6Group> iChildren;
        private readonly Dictionary<ITopology4Source, Topology6Source> iOwnSources;
        private readonly Watchable<ITopologySource> iGroupSource;
        private readonly Watchable<ITopologySender> iSender;
        private Topology6Group iParent;
        private ITopology4Source iParentSource;
        private IDisposable iSourceIndexWatcher;
        private IDisposable iSenderWatcher;

        public Topology6Group(ITopologyNetwork aNetwork, string aRoomId, string aRoomName, string aName, ITopology4Group aGroup, IEnumerable<ITopology4Source> aSources, meldaTo.ILog aLog)
        {
            Room = aRoomName;
            Name = aName;
            iGroup = aGroup;
            iSources4 = aSources;
            iChildren = new Dictionary<ITopology4Source, Topology6Group>();
            iOwnSources = new Dictionary<ITopology4Source, Topology6Source>();
            iGroupSource = new Watchable<ITopologySource>(aNetwork, "GroupSource", null);
            iSender = new Watchable<ITopologySender>(aNetwork, "Sender", TopologySender.None);
            HasTransport = aNetwork.Create<IProxyTransport>().Values.Contains(aGroup.Device);
            Sources = new ITopologySource[0];
        }

        public string Name { get; }
        public string Room { get; }
        public IDevice Device => iGroup.Device;
        public IEnumerable<string> Attributes => iGroup.Attributes;
        public string ProductId => iGroup.ProductId;
        public string ManufacturerName => iGroup.ManufacturerName;
        public string ModelName => iGroup.ModelName;
        public string ProductImageUri => iGroup.ProductImageUri;
        public IWatchable<ITopologySource> GroupSource => iGroupSource;
        public IWatchable<ITopologySender> Sender => iSender;
        public bool HasTransport { get; }
        public bool HasOAuthService => iGroup.HasOAuthService;
        public IProxyOAuth OAuthService => iGroup.OAuthService;
        public bool HasCredentialsService => iGroup.HasCredentialsService;
        public IProxyCredentials CredentialsService => iGroup.CredentialsService;
        public IEnumerable<ITopologySource> Sources { get; private set; }

        /// <summary>
        /// Takes the group as a child when one of this group's sources, not yet taken, is named
        /// after it.
        /// </summary>
        internal bool AddIfIsChild(Topology6Group aGroup)
        {
            ITopology4Source source = iSources4.FirstOrDefault(s => s.Name == aGroup.Name && !iChildren.ContainsKey(s));
            if (source == null)
            {
                return false;
            }
            iChildren.Add(source, aGroup);
            aGroup.iParent = this;
            aGroup.iParentSource = source;
            return true;
        }

        /// <summary>
        /// Lists the sources, the children's in place of the sources they feed, and follows the
        /// current one. Called on a root once the tree is built; the children go first.
        /// </summary>
        internal void EvaluateSources()
        {
            var sources = new List<ITopologySource>();
            foreach (ITopology4Source source in iSources4)
            {
                Topology6Group child;
                if (iChildren.TryGetValue(source, out child))
                {
                    child.EvaluateSources();
                    sources.AddRange(child.Sources);
                }
                else
                {
                    var own = new Topology6Source(this, source);
                    iOwnSources.Add(source, own);
                    sources.Add(own);
                }
            }
            Sources = sources;
            iSourceIndexWatcher = iGroup.SourceIndex.CreateWatcher(index => EvaluateGroupSource());
        }

        /// <summary>
        /// Follows the sender: the group's own when enabled, else that of a child that has one.
        /// </summary>
        internal void EvaluateSenders()
        {
            foreach (Topology6Group child in iChildren.Values)
            {
                child.EvaluateSenders();
            }
            iSenderWatcher = iGroup.Sender.CreateWatcher(sender => EvaluateSender());
        }

        private void EvaluateGroupSource()
        {
            ITopology4Source current = iSources4.FirstOrDefault(s => s.Index == iGroup.SourceIndex.Value);
            Topology6Group child;
            Topology6Source own;
            ITopologySource value = null;
            if (current != null && iChildren.TryGetValue(current, out child))
            {
                value = child.GroupSource.Value;
            }
            else if (current != null && iOwnSources.TryGetValue(current, out own))
            {
                value = own;
            }
            if (iGroupSource.Update(value))
            {
                iParent?.EvaluateGroupSource();
            }
        }

        private void EvaluateSender()
        {
            ITopologySender sender = iGroup.Sender.Value;
            if (!sender.Enabled)
            {
                sender = iChildren.Values.Select(c => c.Sender.Value).FirstOrDefault(s => s.Enabled) ?? sender;
            }
            if (iSender.Update(sender))
            {
                iParent?.EvaluateSender();
            }
        }

        /// <summary>
        /// Makes the source the group's current one, and this group's the current source of the
        /// groups above it.
        /// </summary>
        internal void Select(uint aIndex)
        {
            iGroup.SetSourceIndex(aIndex);
            iParent?.Select(iParentSource.Index);
        }

        public void Dispose()
        {
            iSourceIndexWatcher?.Dispose();
            iSenderWatcher?.Dispose();
            iGroupSource.Dispose();
            iSender.Dispose();
        }
    }
}
