/*
 * Wires one ralvivel client into a device capability watcher, a login handler factory yielding
 * DeezerLoginHandler, an endpoint factory and a logout hook. It then passes them all to
 * RalvivelBackedStreamingService. The endpoint factory builds a RalvivelMediaEndpoint over that
 * same client. It reports the result through callbacks scheduled on the watchable thread.
 */
using System;
using System.Reactive;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using Ralvivel;
using Ralvivel.MediaEndpoint;
using StreamingService.Ralvivel;

namespace StreamingService
{
    /// <summary>
    /// Builds the Deezer service on the ralvivel backend, using username and password login.
    /// </summary>
    public static class StreamingServiceDeezer
    {
        public const string kSupportedFirmware = "Davaar 82";
        public const string kServiceId         = "deezer.com";
        public const string kServiceName       = "Deezer";

        /// <summary>
        /// Id used on the ralvivel side, kept apart from kServiceId, which names the service in
        /// this program.
        /// </summary>
        private const string kRalvivelServiceId = "deezer";

        public static IOwnedStreamingService Create(ILog log,
                                                    IWatchableThread thread,
                                                    RalvivelRestApi ralvivelApi,
                                                    IMediaEndpointPlaylistManager playlistManager,
                                                    bool verboseHttpLogging,
                                                    Action<string> onServiceLoggedOut,
                                                    IObservable<IStandardRoom> observableRoom,
                                                    ILocalisedTextProvider textProvider = null)
        {
            // The endpoint factory closure and the returned service both receive this one client
            // instance.
            var ralvivelClient       = new RalvivelClient(kRalvivelServiceId, ralvivelApi, log);
            // Watches the room's devices for the "deezer" ralvivel service under the
            // PlaylistSourceRequired policy.
            var capabilityWatcher   =
                new RalvivelDeviceCapabilityWatcher(log,
                                                   observableRoom,
                                                   SourceSelectionPolicies.PlaylistSourceRequired,
                                                   kRalvivelServiceId);
            var constructionParams  =
                new RalvivelBackedStreamingServiceConstructionParams(kServiceId,
                                                                    new DefaultStreamingServiceStatusLocalisation(textProvider))
                {
                    ServiceLoginMethod = EPreferredLoginMethod.UsernamePassword,
                    UsernamePasswordBackedEndpointFactory =
                        new UsernamePasswordBackedEndpointFactory((c, s, ct, sc, fc)
                            => CreateEndpoint(log, thread, ralvivelClient, verboseHttpLogging, ct, sc, fc)),
                    LoginHandlerFactory                   =
                        (client, factory) => new DeezerLoginHandler(client, factory, log),
                    OnSuccessfulLogout                    = username =>
                    {
                        onServiceLoggedOut(username);
                        return System.Threading.Tasks.Task.CompletedTask;
                    }
                };
            return
                new RalvivelBackedStreamingService(kServiceId,
                                                  kRalvivelServiceId,
                                                  log,
                                                  thread,
                                                  playlistManager,
                                                  constructionParams,
                                                  ralvivelClient,
                                                  capabilityWatcher);
        }

        /// <summary>
        /// Any exception from the endpoint constructor becomes a failure callback, so the caller
        /// receives one of the two callbacks either way.
        /// </summary>
        private static void CreateEndpoint(ILog log,
                                           IWatchableThread thread,
                                           IRalvivelClient ralvivelClient,
                                           bool verboseHttpLogging,
                                           System.Threading.CancellationToken cancellationToken,
                                           Action<IProxyMediaEndpoint> successCallback,
                                           Action<Exception> failureCallback)
        {
            try
            {
                var endpoint    =
                    new RalvivelMediaEndpoint(log,
                                             kServiceId,
                                             kServiceName,
                                             thread,
                                             ralvivelClient,
                                             default(ERalvivelEndpointOptions));
                // Both outcomes are scheduled on the watchable thread, so the callbacks run there
                // rather than on the caller's thread.
                thread.Schedule(() => successCallback(endpoint));
            }
            catch (Exception e)
            {
                thread.Schedule(() => failureCallback(e));
            }
        }
    }
}
