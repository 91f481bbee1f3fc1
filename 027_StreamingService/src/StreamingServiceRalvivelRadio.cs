/*
 * Builds the Ralvivel radio streaming service. One capability watcher, requiring a radio source,
 * is shared by the client adapter and the service, and the client is shared by the service and
 * every endpoint the factory makes. Endpoint creation needs no login: it constructs a
 * RalvivelMediaEndpoint and reports the outcome on the given thread.
 */
using System;
using System.Threading;
using Ralvivel.MediaEndpoint;
using meldaTo;
using CyreTro.Os.App;
using StreamingService.Ralvivel;
using Ralvivel;

namespace StreamingService
{
    public static class StreamingServiceRalvivelRadio
    {
        /*
         * NB - when changing the firmware version this will also require an update to the .NA code pending decisions around having a common definition site for firmware revisions
         */
        public const string kSupportedFirmware = "Davaar 87";
        /// <summary>
        /// Public id of this service, not the same as kRalvivelServiceId, the id the device
        /// capability watcher is given.
        /// </summary>
        public const string kServiceId = "ralvivel.radio";

        public const string kServiceName = "ralvivel Radio";

        internal const string kRalvivelServiceId = "ralvivel.radios";
        internal const string kRalvivelServiceEndpoint = "ralvivel/radios";

        /// <summary>
        /// Passed to every RalvivelMediaEndpoint created below.
        /// </summary>
        internal const ERalvivelEndpointOptions kEndpointOptions =
            ERalvivelEndpointOptions.EmitNaNForFloatSerialisation;

        public static IOwnedStreamingService Create(
            meldaTo.ILog log,
            IWatchableThread thread,
            RalvivelApiFactory ralvivelApiFactory,
            IMediaEndpointPlaylistManager playlistManager,
            bool verboseHttpLogging,
            System.IObservable<IStandardRoom> observableRoom,
            ILocalisedTextProvider textProvider = null)
        {
            // The watcher and the service are keyed by kRalvivelServiceId, while the construction
            // params and the endpoints use kServiceId.
            RalvivelRadioDeviceCapabilityWatcher deviceCapabilityWatcher = new RalvivelRadioDeviceCapabilityWatcher(
                log: log,
                thread: thread,
                observableRoom: observableRoom,
                sourceSelectionPolicy: StreamingService.SourceSelectionPolicies.RadioSourceRequired,
                ralvivelServiceId: kRalvivelServiceId);

            IRalvivelClient ralvivelClient = new RalvivelRadioClientAdapter(
                    log: log,
                    thread: thread,
                    ralvivelApiFactory: ralvivelApiFactory,
                    deviceCapabilityWatcher: deviceCapabilityWatcher);

            // With ServiceLoginMethod set to None, the factory discards the credentials and
            // subscription arguments and passes on only the token and the two callbacks.
            var constructionParams = new RalvivelBackedStreamingServiceConstructionParams(kServiceId, new DefaultStreamingServiceStatusLocalisation(textProvider))
            {
                ServiceLoginMethod = EPreferredLoginMethod.None,

                UsernamePasswordBackedEndpointFactory = (passwordCredentials, credentialsSubscription, ct, sc, fc) =>
                    CreateEndpoint(log, thread, ralvivelClient, verboseHttpLogging, ct, sc, fc)
            };

            IOwnedStreamingService streamingService = new RalvivelBackedStreamingService(
                kServiceId,
                kRalvivelServiceId,
                log,
                thread,
                playlistManager,
                constructionParams,
                ralvivelClient,
                deviceCapabilityWatcher);

            return streamingService;
        }

        static void CreateEndpoint(
            meldaTo.ILog log,
            IWatchableThread thread,
            IRalvivelClient ralvivelClient,
            bool verboseHttpLogging,
            CancellationToken cancellationToken,
            Action<IProxyMediaEndpoint> successCallback,
            Action<Exception> failureCallback)
        {
            try
            {
                // The endpoint is constructed synchronously on the calling thread; any exception
                // from its constructor becomes a failure callback instead of propagating.
                var endpoint = new RalvivelMediaEndpoint(
                    logger: log,
                    kServiceId,
                    kServiceName,
                    thread: thread,
                    playlistAdapter: ralvivelClient,
                    options: kEndpointOptions
                );

                // Success and failure are both reported through thread.Schedule, never inline, so
                // callers receive callbacks on that thread even when construction fails at once.
                thread.Schedule(() => successCallback(endpoint));
            }
            catch (Exception ex)
            {
                thread.Schedule(() => failureCallback(ex));
            }
        }
    }
}
