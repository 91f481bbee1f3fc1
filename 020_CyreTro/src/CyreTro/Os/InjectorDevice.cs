using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A device built by an injector. Services are added before the device is added to the
    /// network; disposing the device disposes them.
    /// </summary>
    public class InjectorDevice : IInjectorDevice
    {
        private readonly ITopologyNetwork iNetwork;
        private readonly string iUdn;
        private readonly string iLocation;
        private readonly Dictionary<Type, Service> iServices;

        public InjectorDevice(ITopologyNetwork aNetwork, string aUdn, string aLocation)
        {
            iNetwork = aNetwork;
            iUdn = aUdn;
            iLocation = aLocation;
            iServices = new Dictionary<Type, Service>();
        }

        public ITopologyNetwork Network
        {
            get { return iNetwork; }
        }

        public string Udn
        {
            get { return iUdn; }
        }

        /// <summary>
        /// Where the device's description was found; empty for devices that have none.
        /// </summary>
        public string Location
        {
            get { return iLocation; }
        }

        /// <summary>
        /// Registers the service that hands out proxies of type T; a second service for the same
        /// type replaces the first.
        /// </summary>
        public void Add<T>(Service aService) where T : IProxy
        {
            iServices[typeof(T)] = aService;
        }

        public bool HasService(Type aProxyType)
        {
            return iServices.ContainsKey(aProxyType);
        }

        /// <summary>
        /// The services, each with the proxy type it is registered for.
        /// </summary>
        public IEnumerable<KeyValuePair<Type, Service>> Services
        {
            get { return iServices.ToArray(); }
        }

        public void Create<T>(Action<T> aCallback, IDevice aDevice, CancellationToken aCancellationToken) where T : IProxy
        {
            Service service;
            if (!iServices.TryGetValue(typeof(T), out service))
            {
                throw new ServiceNotFoundException(string.Format("{0} has no service for {1}", iUdn, typeof(T).Name));
            }
            service.Create(aCallback, aDevice, aCancellationToken);
        }

        public bool Wait()
        {
            bool settled = true;
            foreach (Service service in iServices.Values.Distinct())
            {
                settled &= service.Wait();
            }
            return settled;
        }

        public void Dispose()
        {
            foreach (Service service in iServices.Values.Distinct())
            {
                service.Dispose();
            }
        }
    }
}
