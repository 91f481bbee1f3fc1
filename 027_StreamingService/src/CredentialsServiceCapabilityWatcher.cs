/*
 * Treats the group behind the room's selected source as supported only when it reports a
 * credentials service, and exposes that group's credentials proxy.
 */
using System;

using meldaTo;

using CyreTro.Os.App;

namespace StreamingService
{
    internal class CredentialsServiceCapabilityWatcher : DeviceCapabilityWatcher
    {
        public CredentialsServiceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicyDelegate)
            : base(log, observableRoom, sourceSelectionPolicyDelegate)
        { }

        /// <summary>
        /// Both members read CurrentDevice, so they give false and null while no source is
        /// selected.
        /// </summary>
        public bool HasCredentialsService => CurrentDevice?.HasCredentialsService ?? false;
        public IProxyCredentials CredentialsService => CurrentDevice?.CredentialsService;

        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            return device.HasCredentialsService;
        }
    }
}
