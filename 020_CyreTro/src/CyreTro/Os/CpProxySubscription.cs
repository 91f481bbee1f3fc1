using System;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A network service's subscription to its control point proxy. Start subscribes, and its
    /// task completes on the proxy's initial event, after the property handlers have run for the
    /// values the device holds. Update hands a change to the network thread, where it runs only
    /// while the service is still subscribed.
    /// </summary>
    public class CpProxySubscription
    {
        private readonly Service iService;
        private readonly ICpProxy iProxy;
        private TaskCompletionSource<bool> iSubscribed;

        /// <summary>
        /// aInitialEvent, which may be null, runs on the initial event before the task completes:
        /// the place to read the values that do not change.
        /// </summary>
        public CpProxySubscription(Service aService, ICpProxy aProxy, Action aInitialEvent)
        {
            iService = aService;
            iProxy = aProxy;
            aProxy.SetPropertyInitialEvent(() =>
            {
                aInitialEvent?.Invoke();
                // A cancelled subscribe stays cancelled.
                iSubscribed?.TrySetResult(true);
            });
        }

        public Task Start()
        {
            Do.Assert(iSubscribed == null);
            iSubscribed = new TaskCompletionSource<bool>();
            iProxy.Subscribe();
            return iSubscribed.Task;
        }

        public void Cancel()
        {
            iSubscribed?.TrySetCanceled();
        }

        public void Stop()
        {
            iProxy.Unsubscribe();
            iSubscribed = null;
        }

        public void Update(Action aUpdate)
        {
            iService.Schedule(() =>
            {
                if (iSubscribed != null)
                {
                    aUpdate();
                }
            });
        }

        public void Update<T>(Watchable<T> aWatchable, T aValue)
        {
            Update(() => aWatchable.Update(aValue));
        }
    }
}
