using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A handle onto one service of a device, given out by IDevice.Create. Disposing it releases
    /// the handle's hold on the service's subscription.
    /// </summary>
    public interface IProxy : IDisposable
    {
        IDevice Device { get; }
    }
}
