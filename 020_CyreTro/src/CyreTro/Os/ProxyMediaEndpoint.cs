using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A device's media server as a media endpoint: its sessions are made by the service's
    /// supervisor. It lists and searches, and its id is the device's udn.
    /// </summary>
    public class ProxyMediaEndpoint : Proxy<ServiceMediaEndpointMock>, IProxy, IProxyMediaEndpoint
    {
        public ProxyMediaEndpoint(ServiceMediaEndpointMock aService, IDevice aDevice) : base(aService, aDevice) { }

        public string Id => service.Device.Udn;
        public string Name => service.Name;
        public IEnumerable<string> Attributes => new[] { ProxyMediaEndpointExtensions.kAttributeList, ProxyMediaEndpointExtensions.kAttributeSearch };
        public string ManufacturerName => string.Empty;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            service.Supervisor.CreateSession(aId, aCallback, aLocale);
        }

        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            service.Supervisor.FetchTabs(aCallback, aLocale);
        }

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
