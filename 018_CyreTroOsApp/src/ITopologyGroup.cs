using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A group of a room: one product, with the services of its device that callers look for.
    /// </summary>
    public interface ITopologyGroup
    {
        string Name { get; }
        IDevice Device { get; }
        /// <summary>
        /// The product's attributes, e.g. "Info", "Debug", "ZoneReceiver".
        /// </summary>
        IEnumerable<string> Attributes { get; }
        /// <summary>
        /// The current source: the group's own, or, where that source is fed by a group below it
        /// in the room, that group's current source.
        /// </summary>
        IWatchable<ITopologySource> GroupSource { get; }
        /// <summary>
        /// The sender that forwards this group's audio: its own or that of a group below it; a
        /// sender not enabled when there is none.
        /// </summary>
        IWatchable<ITopologySender> Sender { get; }
        /// <summary>
        /// True when the device has a Transport service.
        /// </summary>
        bool HasTransport { get; }
        bool HasOAuthService { get; }
        IProxyOAuth OAuthService { get; }
        bool HasCredentialsService { get; }
        IProxyCredentials CredentialsService { get; }
    }
}
