/*
 * Keeps one watchable slot per endpoint id, so callers can watch an endpoint before or after it is
 * registered. MediaEndpoint creates an empty slot on first request. Register fills an existing
 * slot or creates one already filled. UnRegister empties the slot but keeps it, so watchers hold
 * the same object the whole time. Every slot is created with the thread given to the constructor,
 * and all of them are disposed together in Dispose.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class MediaEndpointManager : IMediaEndpointManager, IDisposable
    {
        /// <summary>
        /// These are the known endpoint ids, used as the aId key for MediaEndpoint, Register and
        /// UnRegister.
        /// </summary>
        public const string kMusic         = "music";
        public const string kTidal         = "tidal";
        public const string kQobuz         = "qobuz";
        public const string kTuneIn        = "tunein";
        public const string kPlaylists     = "playlists";
        public const string kLorvoNor     = "lorvonor";
        public const string kDeezer        = "deezer.com";
        public const string kRalvivelRadio  = "ralvivel.radio";

        private readonly IWatchableThread iThread;
        private readonly Dictionary<string, Watchable<INeverNull<IProxyMediaEndpoint>>> iMediaEndpoints;

        public MediaEndpointManager(IWatchableThread aThread)
        {
            iThread = aThread;
            iMediaEndpoints = new Dictionary<string, Watchable<INeverNull<IProxyMediaEndpoint>>>();
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, Watchable<INeverNull<IProxyMediaEndpoint>>> endpoint in iMediaEndpoints)
            {
                endpoint.Value.Dispose();
            }

            // After clearing, a later MediaEndpoint call builds a new slot instead of returning
            // one that was disposed.
            iMediaEndpoints.Clear();
        }

        public IWatchable<INeverNull<IProxyMediaEndpoint>> MediaEndpoint(string aId)
        {
            Watchable<INeverNull<IProxyMediaEndpoint>> watchableEndpoint;
            if (iMediaEndpoints.TryGetValue(aId, out watchableEndpoint))
            {
                return watchableEndpoint;
            }

            // The slot is named "endpoint-" plus the id, for example "endpoint-tidal". It starts
            // with an empty NeverNull rather than null.
            watchableEndpoint = new Watchable<INeverNull<IProxyMediaEndpoint>>(iThread, string.Format("endpoint-{0}", aId), new NeverNull<IProxyMediaEndpoint>());
            iMediaEndpoints[aId] = watchableEndpoint;
            return watchableEndpoint;
        }

        public void Register(string aId, IProxyMediaEndpoint aMediaEndpoint)
        {
            Watchable<INeverNull<IProxyMediaEndpoint>> watchableEndpoint;
            if (iMediaEndpoints.TryGetValue(aId, out watchableEndpoint))
            {
                // Updating the existing slot, rather than replacing it, keeps attached any
                // watchers created earlier through MediaEndpoint.
                watchableEndpoint.Update(new NeverNull<IProxyMediaEndpoint>(aMediaEndpoint));
            }
            else
            {
                watchableEndpoint = new Watchable<INeverNull<IProxyMediaEndpoint>>(iThread, string.Format("endpoint-{0}", aId), new NeverNull<IProxyMediaEndpoint>(aMediaEndpoint));
                iMediaEndpoints[aId] = watchableEndpoint;
            }
        }

        public void UnRegister(string aId)
        {
            // The indexer throws KeyNotFoundException for an id that was never requested or
            // registered. Otherwise the slot stays in the dictionary, now holding an empty value.
            iMediaEndpoints[aId].Update(new NeverNull<IProxyMediaEndpoint>());
        }
    }
}
