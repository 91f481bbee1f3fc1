/*
 * Creates six streaming services that share one OAuth factory, backed by a token registry over the
 * secure settings, and one room stream, then watches each service's endpoint. Every endpoint
 * change is queued on the network's scheduler. There the endpoints map keeps the last endpoint per
 * service id, so the previous endpoint goes to removeEndpoint before the new one goes to
 * addEndpoint. Dispose sets the disposed flag, removes what is still in the map, then disposes
 * everything in the order it was added.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using meldaTo;

using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

using evtaFen;

using Kazoo.Core;

using Ralvivel;

using StreamingService.OAuth;
using StreamingService.Ralvivel;

namespace StreamingService
{
    /// <summary>
    /// Builds the six streaming services over the selected room and hands each signed-in service's
    /// endpoint to the app (addEndpoint, under the service id) until it goes (removeEndpoint).
    /// OAuth tokens are kept in the secure settings. Owns the services and the credentials.
    /// </summary>
    public class StreamingServiceManager : IDisposable
    {
        /// <summary>
        /// Its Schedule runs every endpoint change, so the map and the add and remove callbacks are
        /// touched only from queued work and from Dispose.
        /// </summary>
        private readonly ITopologyNetwork network;
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        /// <summary>
        /// Last endpoint seen per service id, null once a service published null; Dispose walks it
        /// to remove what is still handed out.
        /// </summary>
        private readonly Dictionary<string, IProxyMediaEndpoint> endpoints = new Dictionary<string, IProxyMediaEndpoint>();
        private readonly Action<string, IProxyMediaEndpoint> addEndpoint;
        private readonly Action<string, IProxyMediaEndpoint> removeEndpoint;
        private bool disposed;

        public StreamingServiceManager(ILog log,
                                       ITopologyNetwork network,
                                       ILocalisedTextProvider textProvider,
                                       IHttpClientFactory httpClientFactory,
                                       bool verboseHttpLogging,
                                       IWatchable<IModelRoom> room,
                                       Action<string, IProxyMediaEndpoint> addEndpoint,
                                       Action<string, IProxyMediaEndpoint> removeEndpoint,
                                       StreamingServiceCredentials credentials,
                                       ISecureSettings secureSettings,
                                       RalvivelDeviceDescription ralvivelDeviceDescription)
        {
            this.network = network;
            this.addEndpoint = addEndpoint;
            this.removeEndpoint = removeEndpoint;
            // A null room model maps to a null room here rather than throwing, so the services see
            // null while no room is selected.
            var observableRoom = room.ToObservable().Select(r => r?.Room);

            var tokenRegistry = new OAuthTokenRegistry(new OAuthTokenSecureStorage(secureSettings), log);
            var oauthFactory = new OAuthFactory(log, network, tokenRegistry, false);
            oauthFactory.PopulateWithServices(httpClientFactory, log);
            // One playlist manager is shared by the last two services built below; it is added to
            // disposables after them, so it outlives both in Dispose.
            var playlistManager = new MediaEndpointPlaylistManager();

            Tidal = Add("tidal", StreamingServiceTidal.Create(log, network, oauthFactory, httpClientFactory, verboseHttpLogging,
                StreamingServiceTidal.DefaultLocalisation(textProvider), observableRoom, textProvider));
            Qobuz = Add("qobuz", StreamingServiceQobuz.Create(log, network, oauthFactory, httpClientFactory, verboseHttpLogging,
                StreamingServiceQobuz.DefaultLocalisation(textProvider), observableRoom, textProvider));
            TuneIn = Add("tunein", StreamingServiceTuneIn.Create(log, network, oauthFactory, httpClientFactory, verboseHttpLogging,
                username => StreamingServiceTuneIn.SetRadioPresetNameOn(room.Value?.Room, true, username),
                username => StreamingServiceTuneIn.SetRadioPresetNameOn(room.Value?.Room, false, username),
                observableRoom, textProvider));
            LorvoNor = Add("lorvonor", StreamingServiceLorvoNor.Create(log, network, oauthFactory, httpClientFactory, verboseHttpLogging,
                StreamingServiceLorvoNor.DefaultLocalisation(), observableRoom, textProvider));
            // The REST API is built once here, and the username callback does nothing.
            Deezer = Add("deezer.com", StreamingServiceDeezer.Create(log, network,
                RalvivelRestApiFactory.CreateProductionApi(log, httpClientFactory, ralvivelDeviceDescription), playlistManager,
                verboseHttpLogging, username => { }, observableRoom, textProvider));
            RalvivelRadio = Add("ralvivel.radio", StreamingServiceRalvivelRadio.Create(log, network,
                deviceId => RalvivelRestApiFactory.CreateProductionApi(log, httpClientFactory, new RalvivelDeviceDescription(deviceId,
                    ralvivelDeviceDescription.Name, ralvivelDeviceDescription.Version, ralvivelDeviceDescription.Languages)),
                playlistManager, verboseHttpLogging, observableRoom, textProvider));

            // These are added after every Add call, so they are disposed last, once every service
            // and its watcher are gone.
            disposables.Add(playlistManager);
            disposables.Add(tokenRegistry);
            disposables.Add(credentials);
        }

        public IStreamingService Tidal { get; }
        public IStreamingService Qobuz { get; }
        public IStreamingService TuneIn { get; }
        public IStreamingService LorvoNor { get; }
        public IStreamingService Deezer { get; }
        public IStreamingService RalvivelRadio { get; }

        /// <summary>
        /// Each endpoint the service publishes is added under id (the app's key for it), and the
        /// one before it removed, on the watchable thread.
        /// </summary>
        private IStreamingService Add(string id, IOwnedStreamingService service)
        {
            // The watcher goes before the service, so the service's teardown is not handed on.
            // A change still queued when the manager is disposed is dropped.
            disposables.Add(service.Endpoint.Subscribe(endpoint => network.Schedule(() =>
            {
                if (disposed)
                {
                    return;
                }
                // Example: a service publishes A, then B, then null. A is added; B removes A and
                // adds B; null removes B and stores null, so nothing is added.
                if (endpoints.TryGetValue(id, out var current) && current != null)
                {
                    removeEndpoint(id, current);
                }
                endpoints[id] = endpoint;
                if (endpoint != null)
                {
                    addEndpoint(id, endpoint);
                }
            })));
            disposables.Add(service);
            return service;
        }

        /// <summary>
        /// Runs on the watchable thread: the endpoints still added are removed first.
        /// </summary>
        public void Dispose()
        {
            // Set before the removals, so changes already queued on the scheduler return early
            // instead of adding endpoints again.
            disposed = true;
            foreach (var endpoint in endpoints)
            {
                if (endpoint.Value != null)
                {
                    removeEndpoint(endpoint.Key, endpoint.Value);
                }
            }
            // Runs in order of addition: for each service its watcher, then the service; then the
            // playlist manager, the token registry and the credentials.
            disposables.ForEach(d => d.Dispose());
        }
    }
}
