/*
 * Tracks devices found on the network, builds a service bundle for each one, and publishes,
 * through a watchable unordered collection, the ones whose subscriptions succeed. The injector
 * created in the constructor reports arrivals and departures through OnDeviceAdded and
 * OnDeviceRemoved. These hold a reference on the device and move the work onto the watchable
 * thread. There, CreateInjectorDevice attaches one service for each advertised UPnP service type
 * of version 1 or higher. Add wraps the result in a VolkanoDevice keyed by UDN, and the device
 * reaches watchers once its subscription task finishes. Add and Remove assert they run on that
 * thread, and the continuation in Add schedules back onto it before touching either collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;
using CyreTro.Os.Extensions;
using CyreTro.Os.Support;
using OhSupport = CyreTro.Os.Support;
using LorbeTorTopologyUpdates = lorbeTor.Topology.Updates;
using CyreTro.Os.Exakt;
using LorbeTorTopologyConfiguration = lorbeTor.Topology.Configuration;

namespace CyreTro.Os
{
    public class TopologyVolkano : ITopologyVolkano
    {
        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        private readonly DisposeHandler disposeHandler;
        private readonly InjectorVolkano injectorVolkano;
        private readonly ITopologyNetwork topologyNetwork;
        /// <summary>
        /// Holds every device created by Add, keyed by UDN, including ones still waiting for their
        /// subscription; watchableDevices holds just those whose subscription has finished.
        /// </summary>
        private readonly Dictionary<string, VolkanoDevice> deviceList;
        private readonly WatchableUnordered<IVolkanoDevice> watchableDevices;
        /// <summary>
        /// Set at the start of Dispose; the scheduled add and remove work checks it, so nothing is
        /// built or removed once teardown has begun.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// While false, the injector's add and remove callbacks do nothing; devices that arrive or
        /// leave during that time are not replayed when it is set back to true.
        /// </summary>
        private bool injectorsEnabled = true;

        public TopologyVolkano(meldaTo.ILog log, IWatchableThread thread, ITopologyNetwork topologyNetwork, InjectorVolkanoFactory injectorFactory)
        {
            this.log = log;
            this.thread = thread;
            this.topologyNetwork = topologyNetwork;
            disposed = false;
            disposeHandler = new DisposeHandler();
            deviceList = new Dictionary<string, VolkanoDevice>();
            watchableDevices = new WatchableUnordered<IVolkanoDevice>(thread);
            // The factory receives the add and remove callbacks and the log; the resulting
            // injector is the first thing disposed in Dispose.
            injectorVolkano = injectorFactory(OnDeviceAdded, OnDeviceRemoved, this.log);
        }

        public void EnableInjectors()
        {
            injectorsEnabled = true;
        }

        public void DisableInjectors()
        {
            injectorsEnabled = false;
        }

        public IWatchableUnordered<IVolkanoDevice> Devices => watchableDevices;

        private void OnDeviceAdded(ICpDevice device)
        {
            if (injectorsEnabled)
            {
                // The reference keeps the device alive until the scheduled work runs, and it is
                // released whether or not the topology was disposed in the meantime.
                device.AddRef();
                thread.Schedule(() =>
                                {
                                    if (!disposed)
                                    {
                                        Add(CreateInjectorDevice(device));
                                    }
                                    device.RemoveRef();
                                });
            }
        }

        private void OnDeviceRemoved(ICpDevice device)
        {
            if (injectorsEnabled)
            {
                // The UDN is read now, before scheduling, so Remove receives the key even though
                // the work runs later.
                string udn = device.Udn();
                device.AddRef();
                thread.Schedule(() =>
                                {
                                    if (!disposed)
                                    {
                                        Remove(udn);
                                    }
                                    device.RemoveRef();
                                });
            }
        }

        private void Add(InjectorDeviceFactoryPackage injectorDevicePackage)
        {
            thread.Assert();
            using (disposeHandler.Lock())
            {

                // A Device wrapper is built first to obtain the UDN; if that UDN is already known,
                // the wrapper is disposed and the earlier entry stays.
                var device = new Device(injectorDevicePackage.InjectorDevice);

                if (deviceList.ContainsKey(device.Udn))
                {
                    device.Dispose();
                    return;
                }

                // The flags tell the VolkanoDevice which of the services attached by
                // CreateInjectorDevice are present.
                var volkanoDevice = new VolkanoDevice(device, injectorDevicePackage.HasVolkanoService,
                    injectorDevicePackage.HasProductService, injectorDevicePackage.HasUpdateService, injectorDevicePackage.HasPrivacyService,
                    injectorDevicePackage.HasConfigAppService, injectorDevicePackage.HasZonesService, injectorDevicePackage.HasExaktService);

                deviceList.Add(device.Udn, volkanoDevice);

                // With NotOnCanceled, a cancelled subscription task runs no continuation, so that
                // device stays in deviceList but never reaches watchers.
                volkanoDevice.SubscriptionTask.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        log.Write("Something went wrong. TODO");
                    }
                    else
                    {
                        string macAddress = volkanoDevice.MacAddress; //force realisation of macAddress on thread (if not already there)
                        thread.Schedule(() =>
                        {
                            // The continuation can finish after Remove has run for this UDN.
                            // Membership is checked by instance, so a removed device, or an older
                            // one replaced by a newer entry under the same UDN, is not published.
                            if (deviceList.Values.Contains(volkanoDevice))
                            {
                                watchableDevices.Add(volkanoDevice);
                            }
                        });
                    }
                }, TaskContinuationOptions.NotOnCanceled);
            }
        }

        private void Remove(string deviceUdn)
        {
            thread.Assert();
            using (disposeHandler.Lock())
            {
                if (deviceList.TryGetValue(deviceUdn, out VolkanoDevice volkanoDevice))
                {
                    // A device whose subscription has not finished is only in deviceList, so the
                    // watchable is checked before removing.
                    if (watchableDevices.Values.Contains(volkanoDevice))
                    {
                        watchableDevices.Remove(volkanoDevice);
                    }
                    deviceList.Remove(deviceUdn);
                    // The device is disposed only after both collections have dropped it.
                    volkanoDevice.Dispose();
                }
            }
        }

        private InjectorDeviceFactoryPackage CreateInjectorDevice(ICpDevice device)
        {
            thread.Assert();

            string val = null;
            ICpProxyPeldevioCoUkVolkano1 volkanoService = null;

            // The injector device carries the UDN and the UPnP location; each service below is
            // attached to it under its proxy interface.
            var newDevice = new InjectorDevice(topologyNetwork, device.Udn(), device.GetLocation());

            bool hasVolkano = false;
            bool hasUpdate = false;
            bool hasProduct = false;
            bool hasPrivacy = false;
            bool hasConfigApp = false;
            bool hasZones = false;
            bool hasExakt = false;

            // Each service attribute value is parsed as a version number; a value that is not an
            // unsigned integer makes uint.Parse throw out of this method, so no package is
            // returned.
            if (device.GetAttribute("Upnp.Service.peldevio-co-uk.Volkano", out val))
            {
                if (uint.Parse(val) >= 1)
                {
                    // The Volkano proxy is kept in a local because the Product service below is
                    // given it too; when Volkano is absent, Product receives null.
                    volkanoService = new CpProxyPeldevioCoUkVolkano1(device);
                    newDevice.Add<IProxyVolkano>(new ServiceVolkanoNetwork(newDevice, volkanoService, this.log));
                    hasVolkano = true;
                }
            }

            if (device.GetAttribute("Upnp.Service.peldevio-co-uk.Update", out val))
            {
                // The parsed version is handed on to the update service, unlike the Volkano,
                // Product, Privacy, ConfigApp and Zones services.
                uint serviceVersion = uint.Parse(val);
                if (serviceVersion >= 1)
                {
                    newDevice.Add<LorbeTorTopologyUpdates.IProxyUpdate>(
                        new LorbeTorTopologyUpdates.ServiceUpdateNetwork(newDevice, new CpProxyPeldevioCoUkUpdate2(device), this.log, serviceVersion));
                    hasUpdate = true;
                }
            }

            if (device.GetAttribute("Upnp.Service.av-cyretro-org.Product", out val))
            {
                if (uint.Parse(val) >= 1)
                {
                    newDevice.Add<IProxyProduct>(new ServiceProductNetwork(newDevice, new CpProxyAvCyretroOrgProduct1(device), volkanoService, this.log));
                    hasProduct = true;
                }
            }

            if (device.GetAttribute("Upnp.Service.peldevio-co-uk.Privacy", out val))
            {
                if (uint.Parse(val) >= 1)
                {
                    newDevice.Add<IProxyPrivacy>(new ServicePrivacyNetwork(newDevice, new CpProxyPeldevioCoUkPrivacy1(device), this.log));
                    hasPrivacy = true;
                }
            }

            if (device.GetAttribute("Upnp.Service.av-cyretro.org.ConfigApp", out val))
            {
                if (uint.Parse(val) >= 1)
                {
                    newDevice.Add<IProxyConfigApp>(new LorbeTorTopologyConfiguration.ServiceConfigAppNetwork(newDevice, new CpProxyAvCyretroOrgConfigApp1(device), this.log));
                    hasConfigApp = true;
                }
            }

            if (device.GetAttribute("Upnp.Service.peldevio-co-uk.Zones", out val))
            {
                if (uint.Parse(val) >= 1)
                {
                    newDevice.Add<IProxyZones>(new ServiceZonesNetwork(newDevice, new CpProxyPeldevioCoUkZones1(device), this.log));
                    hasZones = true;
                }
            }

            // Exakt2 takes priority: the older Exakt attribute is checked only when Exakt2 is
            // absent, so a device gets at most one IProxyExakt. If Exakt2 is present with version
            // 0, no Exakt service is attached, even when the older attribute exists.
            if (device.GetAttribute("Upnp.Service.peldevio-co-uk.Exakt2", out val))
            {
                uint serviceVersion = uint.Parse(val);
                if (serviceVersion >= 1)
                {
                    newDevice.Add<IProxyExakt>(new ServiceExakt2Network(newDevice, new CpProxyPeldevioCoUkExakt22(device), this.log, serviceVersion));
                    hasExakt = true;
                }
            }
            else if (device.GetAttribute("Upnp.Service.av-cyretro.org.Exakt", out val))
            {
                uint serviceVersion = uint.Parse(val);
                if (serviceVersion >= 1)
                {
                    newDevice.Add<IProxyExakt>(new ServiceExaktNetwork(newDevice, new CpProxyAvCyretroOrgExakt4(device), this.log, serviceVersion));
                    hasExakt = true;
                }
            }

            return new InjectorDeviceFactoryPackage(newDevice, hasVolkano, hasUpdate, hasProduct, hasPrivacy, hasConfigApp, hasZones, hasExakt);
        }


        /// <summary>
        /// Result of CreateInjectorDevice: the injector device plus one flag for each service that
        /// was attached.
        /// </summary>
        struct InjectorDeviceFactoryPackage
        {
            public InjectorDeviceFactoryPackage(IInjectorDevice device, bool hasVolkanoService, bool hasUpdateService, bool hasProductService, bool hasPrivacyService, bool hasConfigAppService, bool hasZonesService, bool hasExaktService)
            {
                InjectorDevice = device;
                HasVolkanoService = hasVolkanoService;
                HasUpdateService = hasUpdateService;
                HasProductService = hasProductService;
                HasPrivacyService = hasPrivacyService;
                HasConfigAppService = hasConfigAppService;
                HasZonesService = hasZonesService;
                HasExaktService = hasExaktService;
            }

            public IInjectorDevice InjectorDevice { get; }

            public bool HasVolkanoService { get; }

            public bool HasUpdateService { get; }

            public bool HasProductService { get; }

            public bool HasPrivacyService { get; }

            public bool HasConfigAppService { get; }

            public bool HasZonesService { get; }

            public bool HasExaktService { get; }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks the topology disposed and disposes the injector. It then asks the watchable thread
        /// to dispose the published collection and every VolkanoDevice in deviceList, including
        /// ones never published.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before anything is released, so add or remove work already scheduled on the
                // thread finds it and does nothing.
                disposed = true;
                injectorVolkano.Dispose();
                thread.Execute(() =>
                {
                    watchableDevices.Dispose();
                    foreach (VolkanoDevice volkanoDevice in deviceList.Values)
                    {
                        volkanoDevice.Dispose();
                    }
                });
            }
        }
    }
}
