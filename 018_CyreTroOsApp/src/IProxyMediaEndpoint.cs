using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A source of music to browse: a media server, the on-phone playlists or a streaming
    /// service. Browsing goes through the sessions it creates.
    /// </summary>
    public interface IProxyMediaEndpoint : IProxyMediaEndpointV1, IDisposable
    {
        /// <summary>
        /// Words for what the endpoint is and supports, e.g. "Device", "iTunes", "List", "Search",
        /// "Tabs" (see ProxyMediaEndpointExtensions).
        /// </summary>
        IEnumerable<string> Attributes { get; }

        string ManufacturerName { get; }

        /// <summary>
        /// Calls back on the watchable thread with a new session, or with null when none could be
        /// created. aId names the caller in logs.
        /// </summary>
        void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale);

        /// <summary>
        /// Calls back with the endpoint's tabs, each "title,tagId".
        /// </summary>
        void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale);
    }
}
