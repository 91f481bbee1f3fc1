using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using CyreTro.Http;
using CyreTro.Os.App;
using lorbeTor.Topology.Configuration;

namespace CyreTro.Os
{
    /// <summary>
    /// The mock network: creates and removes simulated players, each an InjectorDevice holding the
    /// mock services, and drives those services. Words: create &lt;udn&gt; &lt;room&gt;
    /// [&lt;source type&gt; ...], createserver &lt;udn&gt; &lt;name…&gt; (a media server with an empty
    /// catalogue), remove &lt;udn&gt;, and &lt;udn&gt; &lt;service&gt; &lt;words&gt;,
    /// where a service is named by its proxy type without "IProxy" or "Proxy" (product, volume,
    /// pins, ...).
    /// Devices are reported through the add and remove callbacks; everything runs on the network
    /// thread. No mock service serves content, so the HTTP framework factory is not used.
    /// </summary>
    public class InjectorMock : IMockable
    {
        private const string kConfigKeys = "[{\"key\":\"Radio.TuneInUserName\",\"type\":\"string\",\"meta\":{\"min_len\":0,\"max_len\":64}}]";

        private readonly ITopologyNetwork iNetwork;
        private readonly Action<IInjectorDevice> iAdd;
        private readonly Action<IInjectorDevice> iRemove;
        private readonly meldaTo.ILog iLog;
        private readonly Dictionary<string, InjectorDevice> iDevices = new Dictionary<string, InjectorDevice>();

        public InjectorMock(ITopologyNetwork aNetwork, IHttpFrameworkFactory aHttpFrameworkFactory, Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, meldaTo.ILog aLog)
        {
            iNetwork = aNetwork;
            iAdd = aAdd;
            iRemove = aRemove;
            iLog = aLog;
        }

        /// <summary>
        /// Creating a udn already held, or naming a udn or service not held, throws an exception
        /// naming it; a service's own failure is passed on.
        /// </summary>
        public void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            ExceptionDispatchInfo error = null;
            iNetwork.Execute(() =>
            {
                try
                {
                    Apply(words);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            });
            error?.Throw();
        }

        private void Apply(string[] aWords)
        {
            switch (aWords[0].ToLowerInvariant())
            {
                case "create":
                case "createserver":
                    if (iDevices.ContainsKey(aWords[1]))
                    {
                        throw new ArgumentException("Device " + aWords[1] + " already exists");
                    }
                    iDevices.Add(aWords[1], aWords[0].ToLowerInvariant() == "create" ? Create(aWords[1], aWords[2], aWords.Skip(3)) : CreateServer(aWords[1], string.Join(" ", aWords.Skip(2))));
                    iAdd(iDevices[aWords[1]]);
                    break;
                case "remove":
                    InjectorDevice device = Find(aWords[1]);
                    iDevices.Remove(aWords[1]);
                    iRemove(device);
                    break;
                default:
                    string name = "Proxy" + aWords[1];
                    Service service = Find(aWords[0]).Services.FirstOrDefault(s => s.Key.Name.EndsWith(name, StringComparison.OrdinalIgnoreCase)).Value;
                    if (service == null)
                    {
                        throw new KeyNotFoundException("Device " + aWords[0] + " has no service " + aWords[1]);
                    }
                    service.Execute(aWords.Skip(2));
                    break;
            }
        }

        private InjectorDevice Find(string aUdn)
        {
            InjectorDevice device;
            if (!iDevices.TryGetValue(aUdn, out device))
            {
                throw new KeyNotFoundException("No device " + aUdn);
            }
            return device;
        }

        private InjectorDevice CreateServer(string aUdn, string aName)
        {
            var device = new InjectorDevice(iNetwork, aUdn, string.Empty);
            device.Add<ProxyMediaEndpoint>(new ServiceMediaEndpointMock(device, aName, iLog));
            return device;
        }

        /// <summary>
        /// A player named Main in the room, with a visible source named after each type given, in
        /// that order. The udn is also its product id; it starts out of standby, agreed to the
        /// privacy policy and not associated with a cloud account.
        /// </summary>
        private InjectorDevice Create(string aUdn, string aRoom, IEnumerable<string> aSourceTypes)
        {
            var device = new InjectorDevice(iNetwork, aUdn, string.Empty);
            string sources = new XElement("SourceList", aSourceTypes.Select(t => new XElement("Source",
                new XElement("Name", t), new XElement("Type", t), new XElement("Visible", true), new XElement("SystemName", t)))).ToString();
            device.Add<IProxyProduct>(new ServiceProductMock(device, aRoom, "Main", sources, "Info Time Volume Sender Cloud", "Peldevio", "Mock", aUdn, string.Empty, iLog));
            device.Add<IProxyVolkano>(new ServiceVolkanoMock(device, "00:00:00:00:00:00", aUdn, "1.0.0", iLog));
            device.Add<IProxyVolume>(new ServiceVolumeMock(device, iLog));
            var time = new ServiceTimeMock(device, iLog);
            var info = new ServiceInfoMock(device, iLog, time);
            device.Add<IProxyInfo>(info);
            device.Add<IProxyTime>(time);
            var playlist = new ServicePlaylistMock(device, iLog, time, info);
            device.Add<IProxyPlaylist>(playlist);
            device.Add<IProxyRadio>(new ServiceRadioMock(device, iLog, info));
            device.Add<IProxySdp>(new ServiceSdpMock(device, iLog));
            device.Add<IProxyReceiver>(new ServiceReceiverMock(device, iLog));
            device.Add<IProxySender>(new ServiceSenderMock(device, iLog));
            device.Add<IProxyConfigApp>(new ServiceConfigAppMock(device, kConfigKeys, iLog));
            device.Add<IProxyCloud>(new ServiceCloudMock(device, EAssociationState.NotAssociated.ToString(), iLog));
            device.Add<IProxyPrivacy>(new ServicePrivacyMock(device, new PolicyDetails { PolicyVersion = 1, VersionAgreed = 1 }, iLog));
            device.Add<IProxyOAuth>(new ServiceOAuthMock(device, string.Empty, iLog));
            device.Add<IProxyCredentials>(new ServiceCredentialsMock(device, new[] { "qobuz.com", "tunein.com", "lorvonor.com" }, iLog));
            device.Add<ProxyPins>(new ServicePinsMock(device, 6, new[] { "cyretrosource", "qobuz", "tidal", "tunein" }, playlist, iLog));
            return device;
        }
    }
}
