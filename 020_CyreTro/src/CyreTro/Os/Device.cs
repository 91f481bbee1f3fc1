using System;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The IDevice that callers see for an injector device.
    /// </summary>
    public class Device : IDevice, IDisposable
    {
        private readonly IInjectorDevice iDevice;
        private bool iDisposed;

        public Device(IInjectorDevice aDevice)
        {
            iDevice = aDevice;
        }

        public string Udn
        {
            get { return iDevice.Udn; }
        }

        /// <summary>
        /// Throws ServiceNotFoundException when the device has no service for T. Once this device
        /// is disposed the callback is never called.
        /// </summary>
        public void Create<T>(Action<T> aCallback, CancellationToken aCancellationToken) where T : IProxy
        {
            iDevice.Network.Assert();
            if (!iDisposed)
            {
                iDevice.Create<T>(aCallback, this, aCancellationToken);
            }
        }

        public void Dispose()
        {
            iDisposed = true;
        }
    }
}
