/*
 * Backs a product with a device's Product proxy through a CpProxySubscription. The lambda given to
 * the subscription reads the fixed identity values, and each property event passes its new value
 * to the subscription's Update. Subscribe, cancel and unsubscribe go to Start, Cancel and Stop on
 * that subscription. Set actions run the proxy's synchronous calls on the thread pool.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using meldaTo;

namespace CyreTro.Os
{
    /// <summary>
    /// Product service backed by the device's Product proxy. The product id comes from the
    /// device's Volkano proxy, when it has one. Set actions go to the device; the watchables change
    /// when the device reports the new values.
    /// </summary>
    public class ServiceProductNetwork : ServiceProduct
    {
        private readonly ICpProxyAvCyretroOrgProduct1 iService;
        private readonly CpProxySubscription iSubscription;

        public ServiceProductNetwork(IInjectorDevice aDevice, ICpProxyAvCyretroOrgProduct1 aService, ICpProxyPeldevioCoUkVolkano1 aVolkano, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iService = aService;
            // A null property becomes an empty string, so the identity strings are never null.
            iSubscription = new CpProxySubscription(this, aService, () =>
            {
                Attributes = aService.PropertyAttributes() ?? string.Empty;
                ManufacturerName = aService.PropertyManufacturerName() ?? string.Empty;
                ModelName = aService.PropertyModelName() ?? string.Empty;
                ProductImageUri = aService.PropertyProductImageUri() ?? string.Empty;
                try
                {
                    string productId = null;
                    // Without a Volkano proxy, productId stays null and becomes an empty string.
                    aVolkano?.SyncProductId(out productId);
                    ProductId = productId ?? string.Empty;
                }
                catch (Exception e)
                {
                    // The product still comes up, with no product id.
                    log.With("ServiceProductNetwork", "ProductId").Write("Failed to read the product id.", e);
                }
            });
            // Each value is read when its event fires and then applied through the subscription.
            aService.SetPropertyProductRoomChanged(() => iSubscription.Update(room, aService.PropertyProductRoom()));
            aService.SetPropertyProductNameChanged(() => iSubscription.Update(name, aService.PropertyProductName()));
            aService.SetPropertyStandbyChanged(() => iSubscription.Update(standby, aService.PropertyStandby()));
            aService.SetPropertySourceIndexChanged(() => iSubscription.Update(sourceIndex, aService.PropertySourceIndex()));
            aService.SetPropertySourceXmlChanged(() =>
            {
                // The XML is read as the event fires, and parsed later inside the Update action.
                string xml = aService.PropertySourceXml();
                iSubscription.Update(() =>
                {
                    try
                    {
                        // A parse failure changes neither the SourceXml nor the Sources, because
                        // UpdateSourceXml parses before it updates.
                        UpdateSourceXml(xml);
                    }
                    catch (Exception e)
                    {
                        // Sources keep their last value.
                        log.With("ServiceProductNetwork", "SourceXml").Write("Failed to parse the source XML.", e);
                    }
                });
            });
        }

        protected override Task OnSubscribe() => iSubscription.Start();

        protected override void OnCancelSubscribe() => iSubscription.Cancel();

        protected override void OnUnsubscribe() => iSubscription.Stop();

        /// <summary>
        /// Task.Run keeps the synchronous proxy call off the caller's thread; the returned task
        /// faults if the call throws.
        /// </summary>
        public override Task SetStandby(bool aValue) => Task.Run(() => iService.SyncSetStandby(aValue));

        public override Task SetSourceIndex(uint aValue) => Task.Run(() => iService.SyncSetSourceIndex(aValue));

        public override void Dispose()
        {
            base.Dispose();
            // The proxy is disposed only after the base service.
            iService.Dispose();
        }
    }
}
