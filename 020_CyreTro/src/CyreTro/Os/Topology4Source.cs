/*
 * Presents one product source inside a fourth-layer group. Its own details come from the product
 * source, and its service members read from the group on every access.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A source of a fourth-layer group; its OAuth and Credentials services are those of the
    /// group's device.
    /// </summary>
    public class Topology4Source : ITopology4Source
    {
        private readonly Topology4Group iGroup;
        private readonly IProductSource iSource;

        public Topology4Source(Topology4Group aGroup, IProductSource aSource)
        {
            iGroup = aGroup;
            iSource = aSource;
        }

        public uint Index => iSource.Index;
        public string Name => iSource.Name;
        public string SystemName => iSource.SystemName;
        public string Type => iSource.Type;
        public bool Visible => iSource.Visible;
        public bool HasOAuthService => iGroup.HasOAuthService;
        public bool HasCredentialsService => iGroup.HasCredentialsService;
        /// <summary>
        /// These are read from the group each time, so they reflect proxies assigned after this
        /// source was made.
        /// </summary>
        public IProxyOAuth OAuthService => iGroup.OAuthService;
        public IProxyCredentials CredentialsService => iGroup.CredentialsService;

        /// <summary>
        /// Goes straight to the group's CredentialsService, so it needs HasCredentialsService to be
        /// true; otherwise the null proxy throws.
        /// </summary>
        public void Create(string aId, Action<ICredentialsSubscription> aCallback)
        {
            iGroup.CredentialsService.Create(aId, aCallback);
        }
    }
}
