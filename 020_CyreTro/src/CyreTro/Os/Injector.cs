using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Extensions;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the injectors: finds the devices that offer one service type through the UPnP
    /// control point and reports each, as an injector device holding the services it advertises,
    /// through the add and remove callbacks. These are the topology network's own Add and Remove
    /// (Application.Init), and the devices' services run on that network.
    /// </summary>
    public abstract class Injector : IDisposable
    {
        protected readonly meldaTo.ILog iLog;
        private readonly ITopologyNetwork iNetwork;
        private readonly Action<IInjectorDevice> iAdd;
        private readonly Action<IInjectorDevice> iRemove;
        private readonly Dictionary<string, IInjectorDevice> iDevices;
        private readonly CpDeviceListUpnpServiceType iDeviceList;
        private bool iDisposed;

        protected Injector(string aDomain, string aType, uint aVersion, Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, meldaTo.ILog aLog)
        {
            iNetwork = (ITopologyNetwork)aAdd.Target;
            iAdd = aAdd;
            iRemove = aRemove;
            iLog = aLog;
            iDevices = new Dictionary<string, IInjectorDevice>();
            iDeviceList = new CpDeviceListUpnpServiceType(aDomain, aType, aVersion, Added, Removed);
        }

        /// <summary>
        /// Adds to the device the services the discovered device advertises. Runs on the network
        /// thread.
        /// </summary>
        protected abstract void AddServices(InjectorDevice aDevice, ICpDevice aCpDevice);

        /// <summary>
        /// The version at which the discovered device advertises the service (an attribute such
        /// as "Upnp.Service.av-cyretro-org.Volume"); 0 when it does not.
        /// </summary>
        protected static uint Version(ICpDevice aDevice, string aService)
        {
            string version;
            return aDevice.GetAttribute(aService, out version) ? uint.Parse(version) : 0;
        }

        private void Added(ICpDevice aDevice)
        {
            aDevice.AddRef();
            iNetwork.Schedule(() =>
            {
                if (!iDisposed && !iDevices.ContainsKey(aDevice.Udn()))
                {
                    var device = new InjectorDevice(iNetwork, aDevice.Udn(), aDevice.GetLocation());
                    AddServices(device, aDevice);
                    iDevices.Add(device.Udn, device);
                    iAdd(device);
                }
                aDevice.RemoveRef();
            });
        }

        private void Removed(ICpDevice aDevice)
        {
            string udn = aDevice.Udn();
            iNetwork.Schedule(() => Remove(udn));
        }

        private void Remove(string aUdn)
        {
            IInjectorDevice device;
            if (iDevices.TryGetValue(aUdn, out device))
            {
                iDevices.Remove(aUdn);
                iRemove(device);
            }
        }

        /// <summary>
        /// Searches again for devices. With a full reset the devices already found are removed
        /// first, so each one found again is added afresh.
        /// </summary>
        public void Refresh(bool aFullReset)
        {
            if (aFullReset)
            {
                iNetwork.Execute(() => iDevices.Keys.ToList().ForEach(Remove));
            }
            iDeviceList.Refresh();
        }

        /// <summary>
        /// Stops the search and removes the devices found.
        /// </summary>
        public void Dispose()
        {
            iDeviceList.Dispose();
            iNetwork.Execute(() =>
            {
                iDisposed = true;
                iDevices.Keys.ToList().ForEach(Remove);
            });
        }
    }
}
