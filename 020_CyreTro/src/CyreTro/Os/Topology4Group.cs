/*
 * Wraps a third-layer group. Most members pass straight through to its inner group, but each
 * change of the sources is republished as new fourth-layer sources. OAuthService and
 * CredentialsService are assigned from inside the assembly after construction and stay null when
 * the device lacks them. Each Topology4Source reads these through the group, so later assignments
 * reach sources already handed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A fourth-layer group: a third-layer group with its sources as fourth-layer sources, and
    /// proxies onto its device's OAuth and Credentials services, where it has them. Disposing it
    /// closes the proxies.
    /// </summary>
    public class Topology4Group : ITopology4Group, IDisposable
    {
        private readonly ITopology2Group iGroup;
        private readonly Watchable<IEnumerable<IWatchable<ITopology4Source>>> iSources;
        private readonly IDisposable iSourcesWatcher;

        public Topology4Group(ITopologyNetwork aNetwork, ITopology3Group aGroup)
        {
            iGroup = aGroup.Group;
            Sender = aGroup.Sender;
            // Until the watcher delivers, Sources reads as an empty array.
            iSources = new Watchable<IEnumerable<IWatchable<ITopology4Source>>>(aNetwork, "Sources", new IWatchable<ITopology4Source>[0]);
            // Every sources update builds a new array with a new watchable and a new
            // Topology4Source for each product source. Each watchable is named after its source.
            iSourcesWatcher = iGroup.Sources.CreateWatcher(sources => iSources.Update(sources
                .Select(s => new Watchable<ITopology4Source>(aNetwork, s.Name, new Topology4Source(this, s))).ToArray()));
        }

        public string Id => iGroup.Id;
        public IEnumerable<string> Attributes => iGroup.Attributes;
        public string ModelName => iGroup.ModelName;
        public string ManufacturerName => iGroup.ManufacturerName;
        public string ProductId => iGroup.ProductId;
        public string ProductImageUri => iGroup.ProductImageUri;
        public IDevice Device => iGroup.Device;
        public IWatchable<string> Room => iGroup.Room;
        public IWatchable<string> Name => iGroup.Name;
        public IWatchable<bool> Standby => iGroup.Standby;
        public IWatchable<uint> SourceIndex => iGroup.SourceIndex;
        public IWatchable<IEnumerable<IWatchable<ITopology4Source>>> Sources => iSources;
        public IWatchable<ITopologySender> Sender { get; }
        /// <summary>
        /// These are true only once the internal setters below have assigned a proxy.
        /// </summary>
        public bool HasOAuthService => OAuthService != null;
        public bool HasCredentialsService => CredentialsService != null;
        public IProxyOAuth OAuthService { get; internal set; }
        public IProxyCredentials CredentialsService { get; internal set; }

        public void SetStandby(bool aValue)
        {
            iGroup.SetStandby(aValue);
        }

        public void SetSourceIndex(uint aValue)
        {
            iGroup.SetSourceIndex(aValue);
        }

        public void Dispose()
        {
            // The watcher is disposed before iSources, so no update can reach a disposed
            // watchable. The service proxies are then disposed if they were set.
            iSourcesWatcher.Dispose();
            iSources.Dispose();
            OAuthService?.Dispose();
            CredentialsService?.Dispose();
        }
    }
}
