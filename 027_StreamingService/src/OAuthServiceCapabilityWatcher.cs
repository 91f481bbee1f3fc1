/*
 * Treats the group behind the room's selected source as supported only when it reports an OAuth
 * service, and exposes that group's OAuth proxy.
 */
using System;

using meldaTo;

using CyreTro.Os.App;

namespace StreamingService
{
    internal class OAuthServiceCapabilityWatcher : DeviceCapabilityWatcher
    {
        public OAuthServiceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicyDelegate)
            : base(log, observableRoom, sourceSelectionPolicyDelegate)
        { }

        /// <summary>
        /// Both members read CurrentDevice, so they give false and null while no source is
        /// selected.
        /// </summary>
        public bool HasOAuthService => CurrentDevice?.HasOAuthService ?? false;
        public IProxyOAuth OAuthService => CurrentDevice?.OAuthService;

        protected override bool DoesDeviceHaveCapabilities(ITopologyGroup device)
        {
            return device.HasOAuthService;
        }
    }
}
