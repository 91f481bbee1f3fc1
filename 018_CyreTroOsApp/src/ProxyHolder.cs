using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds a proxy onto one service of a device while it lives. aOpen gets the proxy when it
    /// comes; a device without the service gives none. Disposing calls aClose with the proxy, if
    /// it came, then disposes it. Used on the network thread.
    /// </summary>
    internal sealed class ProxyHolder<T> : IDisposable where T : class, IProxy
    {
        private readonly CancellationTokenSource iCancellation = new CancellationTokenSource();
        private readonly Action<T> iClose;
        private T iProxy;

        public ProxyHolder(IDevice aDevice, Action<T> aOpen, Action<T> aClose = null)
        {
            iClose = aClose;
            try
            {
                aDevice.Create<T>(aProxy =>
                {
                    iProxy = aProxy;
                    aOpen(aProxy);
                }, iCancellation.Token);
            }
            catch (ServiceNotFoundException)
            {
                HasService = false;
                return;
            }
            HasService = true;
        }

        public T Proxy => iProxy;

        public bool HasService { get; }

        public void Dispose()
        {
            iCancellation.Cancel();
            iCancellation.Dispose();
            if (iProxy != null)
            {
                iClose?.Invoke(iProxy);
                iProxy.Dispose();
                iProxy = null;
            }
        }
    }
}
