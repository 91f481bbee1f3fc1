using System;
using System.Threading.Tasks;

namespace StreamingService
{
    /// <summary>
    /// Whether the device has the service enabled, and a way to enable it.
    /// </summary>
    public interface IServiceEnabledWatcher
    {
        IObservable<bool> EnabledState { get; }
        Task Enable();
    }
}
