/*
 * Carries the options for building a Ralvivel-backed streaming service on top of the shared base
 * parameters; each extra setting is an optional property with a default.
 */
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.Ralvivel
{
    internal class RalvivelBackedStreamingServiceConstructionParams : StreamingServiceConstructionParams2
    {
        public RalvivelBackedStreamingServiceConstructionParams(string serviceId, IStreamingServiceStatusLocalisation statusLocalisation) : base(serviceId, statusLocalisation)
        {
        }

        /// <summary>
        /// Left at None, the service follows the same client-state path as UsernamePassword but
        /// reports false for both login support flags.
        /// </summary>
        public EPreferredLoginMethod ServiceLoginMethod { get; set; } = EPreferredLoginMethod.None;

        public OAuthBackedEndpointFactory OAuthBackedEndpointFactory { get; set; } = null;

        public UsernamePasswordBackedEndpointFactory UsernamePasswordBackedEndpointFactory { get; set; } = null;

        /// <summary>
        /// When this is left null, the service creates a default RalvivelLoginHandler.
        /// </summary>
        public RalvivelBackedStreamingService.LoginHandlerFactory LoginHandlerFactory { get; set; } = null;
    }
}
