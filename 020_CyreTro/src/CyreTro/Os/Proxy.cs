using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Base of the proxies a service hands out: it holds the service for the proxy's members to
    /// forward to. Disposing it, once, ends its hold on the service's subscription.
    /// </summary>
    public abstract class Proxy<T> where T : Service
    {
        protected readonly T service;
        private readonly IDevice iDevice;
        private bool iDisposed;

        protected Proxy(T aService, IDevice aDevice)
        {
            service = aService;
            iDevice = aDevice;
        }

        public IDevice Device
        {
            get { return iDevice; }
        }

        /// <summary>
        /// Runs on the network thread. Further calls do nothing.
        /// </summary>
        public void Dispose()
        {
            service.Assert();
            if (!iDisposed)
            {
                iDisposed = true;
                service.Unsubscribe(this);
            }
        }
    }
}
