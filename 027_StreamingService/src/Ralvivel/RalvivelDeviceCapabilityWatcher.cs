using System;
using System.Linq;

using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace StreamingService.Ralvivel
{
    internal class RalvivelDeviceCapabilityWatcher : DeviceCapabilityWatcher
    {
        private readonly string ralvivelServiceId;

        public RalvivelDeviceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicy, string ralvivelServiceId)
            : base(log, observableRoom, sourceSelectionPolicy)
        {
            this.ralvivelServiceId = ralvivelServiceId;
        }

        /// <summary>
        /// The attribute check ignores case on the device side only. Both the "ralvivel" attribute
        /// and the service id must be present, and the service id must already be lower case to
        /// match.
        /// </summary>
        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            var attributes = device.Attributes.Select(x => x.ToLowerInvariant()).ToList();

            var hasRalvivelSource = attributes.Contains("ralvivel");
            var hasService = attributes.Contains(this.ralvivelServiceId);

            return hasRalvivelSource && hasService;
        }
    }
}
