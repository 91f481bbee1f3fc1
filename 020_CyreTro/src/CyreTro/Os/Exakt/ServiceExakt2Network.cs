/*
 * Feeds the shared watchable device list from a network proxy that publishes the list as JSON. The
 * constructor registers two callbacks on the proxy. The initial-event callback completes the task
 * that OnSubscribe returns. The device-list-changed callback parses the JSON and schedules an
 * update on the device's network. OnSubscribe sets isSubscribed and creates a fresh task source,
 * and OnUnsubscribe clears both, so OnSubscribe expects to be called again only after
 * OnUnsubscribe.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Os.App;
using meldaTo;

namespace CyreTro.Os.Exakt
{
    public class ServiceExakt2Network : ServiceExakt
    {
        private readonly ICpProxyPeldevioCoUkExakt22 service;
        private bool isSubscribed;
        private TaskCompletionSource<bool> subscribedTaskSource;

        public ServiceExakt2Network(IInjectorDevice device, ICpProxyPeldevioCoUkExakt22 service, meldaTo.ILog log, uint serviceVersion) : base(device, log, serviceVersion)
        {
            this.service = service;
            service.SetPropertyInitialEvent(HandleInitialEvent);
            service.SetPropertyDeviceListChanged(HandleDeviceListChanged);
        }

        protected override Task OnSubscribe()
        {
            // A second subscribe without an unsubscribe in between trips this assertion.
            Do.Assert(subscribedTaskSource == null);
            subscribedTaskSource = new TaskCompletionSource<bool>();
            service.Subscribe();
            isSubscribed = true;

            return subscribedTaskSource.Task;
        }

        protected override void OnCancelSubscribe()
        {
            if (subscribedTaskSource != null)
            {
                subscribedTaskSource.TrySetCanceled();
            }
        }

        protected override void OnUnsubscribe()
        {
            service?.Unsubscribe();
            subscribedTaskSource = null;
            isSubscribed = false;
        }

        private void HandleInitialEvent()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                // Once OnCancelSubscribe has cancelled the task, SetResult would throw, so
                // completion is skipped.
                if (!subscribedTaskSource.Task.IsCanceled)
                {
                    subscribedTaskSource.SetResult(true);
                }
            });
        }

        private void HandleDeviceListChanged()
        {
            disposeHandler.WhenNotDisposed(() =>
            {
                var deviceListJson = service.PropertyDeviceList();

                DeviceList deviceList;

                try
                {
                    deviceList = CyreTro.Os.Exakt.DeviceList.FromJson(deviceListJson);

                    // Parsing happens here, but the watchable update is deferred to the network's
                    // scheduled work. There it runs only if the service is still subscribed and
                    // not disposed at the moment the action executes.
                    Device.Network.Schedule(() =>
                    {
                        disposeHandler.WhenNotDisposed(() =>
                        {
                            if (isSubscribed)
                            {
                                watchableDeviceList.Update(deviceList);
                            }
                        });
                    });
                    
                }
                catch (Exception e)
                {
                    // Invalid JSON is logged and nothing is scheduled, so watchers keep the
                    // previous list.
                    this.log.With("ServiceExakt2Network", nameof(HandleDeviceListChanged))
                            .Write("Error deserializing Exakt Device List", e);
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
            service.Dispose();
        }
    }
}
