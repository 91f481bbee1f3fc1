/*
 * Adds network-backed services to each device that the base Injector finds under the
 * av.cyretro.org Product type. AddServices asks Version about every known service and adds one
 * only when the device reports version 1 or later. Each service is keyed by the proxy type that
 * consumers look it up by. Product is added in every case, Volkano must come before it, and Cloud
 * picks its proxy by version.
 */
using System;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;
using lorbeTor.Topology.Configuration;

namespace CyreTro.Os
{
    /// <summary>
    /// Finds the players (devices with the av.cyretro.org Product service) and gives each the
    /// network services it advertises: the product, its audio services, and its cloud, account
    /// and configuration services.
    /// </summary>
    public class InjectorProduct : Injector
    {
        /// <summary>
        /// Prefix of the av-cyretro-org service names; kAv + "Volume" gives
        /// "Upnp.Service.av-cyretro-org.Volume".
        /// </summary>
        private const string kAv = "Upnp.Service.av-cyretro-org.";

        /// <summary>
        /// Passes domain av.cyretro.org, type Product and version 1 to the base Injector, along
        /// with the callbacks it uses to add and remove devices.
        /// </summary>
        public InjectorProduct(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, meldaTo.ILog aLog)
            : base("av.cyretro.org", "Product", 1, aAdd, aRemove, aLog)
        {
        }

        protected override void AddServices(InjectorDevice aDevice, ICpDevice aCpDevice)
        {
            // The product service reads the product id from the Volkano service, when there is one.
            CpProxyPeldevioCoUkVolkano1 volkano = null;
            // Checked first because the Product service below takes this proxy; it receives null
            // when the device has no Volkano service.
            if (Version(aCpDevice, ServiceNamespaces.kVolkano) >= 1)
            {
                volkano = new CpProxyPeldevioCoUkVolkano1(aCpDevice);
                aDevice.Add<IProxyVolkano>(new ServiceVolkanoNetwork(aDevice, volkano, iLog));
            }
            // Added without a version check, unlike every other service here.
            aDevice.Add<IProxyProduct>(new ServiceProductNetwork(aDevice, new CpProxyAvCyretroOrgProduct1(aCpDevice), volkano, iLog));
            if (Version(aCpDevice, kAv + "Volume") >= 1)
            {
                aDevice.Add<IProxyVolume>(new ServiceVolumeNetwork(aDevice, new CpProxyAvCyretroOrgVolume1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Info") >= 1)
            {
                aDevice.Add<IProxyInfo>(new ServiceInfoNetwork(aDevice, new CpProxyAvCyretroOrgInfo1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Time") >= 1)
            {
                aDevice.Add<IProxyTime>(new ServiceTimeNetwork(aDevice, new CpProxyAvCyretroOrgTime1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Transport") >= 1)
            {
                aDevice.Add<IProxyTransport>(new ServiceTransportNetwork(aDevice, new CpProxyAvCyretroOrgTransport1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Playlist") >= 1)
            {
                aDevice.Add<IProxyPlaylist>(new ServicePlaylistNetwork(aDevice, new CpProxyAvCyretroOrgPlaylist1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Radio") >= 1)
            {
                aDevice.Add<IProxyRadio>(new ServiceRadioNetwork(aDevice, new CpProxyAvCyretroOrgRadio1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Sdp") >= 1)
            {
                aDevice.Add<IProxySdp>(new ServiceSdpNetwork(aDevice, new CpProxyAvCyretroOrgSdp1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Receiver") >= 1)
            {
                aDevice.Add<IProxyReceiver>(new ServiceReceiverNetwork(aDevice, new CpProxyAvCyretroOrgReceiver1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Sender") >= 1)
            {
                aDevice.Add<IProxySender>(new ServiceSenderNetwork(aDevice, new CpProxyAvCyretroOrgSender1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "Pins") >= 1)
            {
                // Pins is keyed by the ProxyPins class rather than an interface, so it must be
                // looked up by that type.
                aDevice.Add<ProxyPins>(new ServicePinsNetwork(aDevice, new CpProxyAvCyretroOrgPins1(aCpDevice), iLog));
            }
            if (Version(aCpDevice, kAv + "OAuth") >= 1)
            {
                aDevice.Add<IProxyOAuth>(new ServiceOAuthNetwork(aDevice, new CpProxyAvCyretroOrgOAuth1(aCpDevice), iLog));
            }
            // ConfigApp's name comes from ServiceNamespaces, not from the kAv prefix.
            if (Version(aCpDevice, ServiceNamespaces.kConfigApp) >= 1)
            {
                aDevice.Add<IProxyConfigApp>(new ServiceConfigAppNetwork(aDevice, new CpProxyAvCyretroOrgConfigApp1(aCpDevice), iLog));
            }
            // A device with the first version of the Cloud service is reached through the adapter
            // onto the second.
            uint cloud = Version(aCpDevice, "Upnp.Service.peldevio-co-uk.Cloud");
            // A version of 0 adds no Cloud service.
            if (cloud >= 1)
            {
                // Versions 2 and up, including a version 3 device, get the Cloud2 proxy directly.
                // Either way ServiceCloudNetwork only deals with ICpProxyPeldevioCoUkCloud2.
                ICpProxyPeldevioCoUkCloud2 proxy = cloud >= 2 ? (ICpProxyPeldevioCoUkCloud2)new CpProxyPeldevioCoUkCloud2(aCpDevice) : new CpProxyPeldevioCoUkCloud1To2Adapter(new CpProxyPeldevioCoUkCloud1(aCpDevice));
                aDevice.Add<IProxyCloud>(new ServiceCloudNetwork(aDevice, proxy, iLog));
            }
        }
    }
}
