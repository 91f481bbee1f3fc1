/*
 * Keeps two independent registries keyed by string: playlist handlers, which are endpoints that
 * also implement IMediaEndpointPlaylists, and playlist checkers. Endpoints are added with Register
 * and removed with UnRegister. Checkers are added and removed with RegisterChecker and
 * UnRegisterChecker. Callers look entries up with GetHandlerFor and GetCheckerFor. Every add,
 * remove and lookup asserts its precondition through the IsRegistered or IsCheckerRegistered
 * checks. Dispose then asserts that callers have already removed every handler and checker.
 */
namespace StreamingService
{
    using System.Collections.Generic;

    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    /// <summary>
    ///     Provides an interface to any assembly that implements IStreamingServiceProtocol to allow us to fetch
    ///     playlists from endpoints from within the Diagnostic (or elsewhere) area that implements the IMediaEndpoint
    ///     playlist interface.
    /// </summary>
    public class MediaEndpointPlaylistManager : IMediaEndpointPlaylistManager
    {
        /// <summary>
        /// Handlers, like checkers, are keyed by endpoint Id. These maps take no lock, unlike the
        /// favourites manager.
        /// </summary>
        private readonly Dictionary<string, IMediaEndpointPlaylists> playlistHandlers;

        /// <summary>
        /// Checkers are stored under their own ServiceId. RegisterChecker, both UnRegisterChecker
        /// overloads and GetCheckerFor all use that value as the key.
        /// </summary>
        private readonly Dictionary<string, IMediaEndpointPlaylistsChecker> playlistCheckers;

        /// <summary>
        ///     Constructor
        /// </summary>
        public MediaEndpointPlaylistManager()
        {
            this.playlistHandlers = new Dictionary<string, IMediaEndpointPlaylists>();
            this.playlistCheckers = new Dictionary<string, IMediaEndpointPlaylistsChecker>();
        }

        /// <inheritdoc />
        public bool IsRegistered(string endpointId)
        {
            // A null or empty id returns false before reaching ContainsKey, which throws
            // ArgumentNullException for a null key. So IsRegistered("") and IsRegistered(null) are
            // both false.
            return !string.IsNullOrEmpty(endpointId) && this.playlistHandlers.ContainsKey(endpointId);
        }

        /// <inheritdoc />
        public bool IsRegistered(IProxyMediaEndpoint endpoint)
        {
            // A null endpoint gives a null Id through the null-conditional access, so it reports
            // false rather than throwing.
            return this.IsRegistered(endpoint?.Id);
        }

        /// <inheritdoc />
        public bool IsCheckerRegistered(string endpointId)
        {
            return !string.IsNullOrEmpty(endpointId) && this.playlistCheckers.ContainsKey(endpointId);
        }

        /// <inheritdoc />
        public bool Register(IProxyMediaEndpoint endpoint)
        {
            Do.Assert(endpoint != null, "Can't register an empty endpoint");
            // Adding an id a second time would also make Dictionary.Add throw ArgumentException,
            // so this assertion guards the Add below.
            Do.Assert(!this.IsRegistered(endpoint.Id), "Can't register an already registered endpoint");

            // An endpoint without the playlists interface is not stored and the method returns
            // false. IsRegistered stays false for it, so UnRegister's assertion fails for it too.
            // Callers should only unregister endpoints whose Register returned true.
            if (endpoint is IMediaEndpointPlaylists endpointPlaylists)
            {
                this.playlistHandlers.Add(endpoint.Id, endpointPlaylists);
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public void UnRegister(IProxyMediaEndpoint endpoint)
        {
            Do.Assert(endpoint != null, "Can't unregister an empty endpoint");
            Do.Assert(this.IsRegistered(endpoint.Id), "Can't unregister an endpoint not already registered");

            this.playlistHandlers.Remove(endpoint.Id);
        }

        /// <inheritdoc />
        public void RegisterChecker(IMediaEndpointPlaylistsChecker checker)
        {
            Do.Assert(checker != null, "Can't register a null checker");
            // The duplicate check uses ServiceId, the same key the Add below uses.
            Do.Assert(!this.IsCheckerRegistered(checker.ServiceId), "Can't register and already registered checker");

            this.playlistCheckers.Add(checker.ServiceId, checker);
        }

        /// <inheritdoc />
        public void UnRegisterChecker(IMediaEndpointPlaylistsChecker checker)
        {
            Do.Assert(checker != null, "Can't unregister a NULL checker");

            // The checker itself is not compared; removal goes only by its ServiceId.
            this.UnRegisterChecker(checker.ServiceId);
        }

        /// <inheritdoc />
        public void UnRegisterChecker(string endpointId)
        {
            Do.Assert(!string.IsNullOrEmpty(endpointId), "No endpointId given");
            Do.Assert(this.IsCheckerRegistered(endpointId), "Can't unregister a checker not already registered");

            this.playlistCheckers.Remove(endpointId);
        }

        /// <inheritdoc />
        public IMediaEndpointPlaylists GetHandlerFor(string endpointId)
        {
            Do.Assert(this.IsRegistered(endpointId));
            // The Dictionary indexer throws KeyNotFoundException for an id that was never
            // registered or was already removed.
            return this.playlistHandlers[endpointId];
        }

        /// <inheritdoc />
        public IMediaEndpointPlaylistsChecker GetCheckerFor(string endpointId)
        {
            Do.Assert(this.IsCheckerRegistered(endpointId));
            return this.playlistCheckers[endpointId];
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is false only for a finalizer-style call, which does nothing here.
        /// The public Dispose passes true, so only that path checks that both maps are empty.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Make sure everything is unregistered.
                Do.Assert(this.playlistHandlers.Count == 0, "Endpoint(s) are still registered");
                Do.Assert(this.playlistCheckers.Count == 0, "Checker(s) are still registered");
            }
        }
    }
}
