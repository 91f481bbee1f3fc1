/*
 * Binds the Zones base class to a device's Zones proxy. A CpProxySubscription runs the subscribe,
 * cancel and unsubscribe steps and carries the updates. Each mappings event is parsed from JSON
 * into a list of zone mappings and pushed through that subscription.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;
using meldaTo;
using Newtonsoft.Json;

namespace CyreTro.Os
{
    /// <summary>
    /// Zones service backed by the device's Zones proxy.
    /// </summary>
    public class ServiceZonesNetwork : ServiceZones
    {
        private readonly ICpProxyPeldevioCoUkZones1 iService;
        private readonly CpProxySubscription iSubscription;

        public ServiceZonesNetwork(IInjectorDevice aDevice, ICpProxyPeldevioCoUkZones1 aService, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            // This subscription object receives every OnSubscribe, OnCancelSubscribe and
            // OnUnsubscribe call, and it also forwards each parsed mappings value.
            iSubscription = new CpProxySubscription(this, aService, null);
            aService.SetPropertyMappingsChanged(() =>
            {
                try
                {
                    // A JSON null deserialises to a null list, which is published as an empty set
                    // of mappings.
                    List<ZoneMapping> value = JsonConvert.DeserializeObject<List<ZoneMapping>>(aService.PropertyMappings());
                    iSubscription.Update(mappings, (IEnumerable<IZoneMapping>)value ?? new IZoneMapping[0]);
                }
                catch (Exception e)
                {
                    // The mappings keep their last value.
                    log.With("ServiceZonesNetwork", "Mappings").Write("Failed to parse the zone mappings.", e);
                }
            });
        }

        /// <summary>
        /// Starting, cancelling and stopping are all delegated to iSubscription.
        /// </summary>
        protected override Task OnSubscribe() => iSubscription.Start();

        protected override void OnCancelSubscribe() => iSubscription.Cancel();

        protected override void OnUnsubscribe() => iSubscription.Stop();

        public override void Dispose()
        {
            // The base is disposed first, then the proxy.
            base.Dispose();
            iService.Dispose();
        }
    }
}
