/*
 * Builds the store's middleware list, holding one device-update middleware. Its update manager is
 * resolved from the Mvx container through a factory, while the log is resolved immediately.
 */
using System.Collections.Generic;
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Configuration.DeviceUpdates.Store;
using MvvmCross.Platform;
using meldaTo;
using Redux;

namespace Kazoo.Core.Redux
{
    internal static class AppMiddleware
    {
        internal static List<Middleware<AppState>> Create()
        {
            var middleware = new List<Middleware<AppState>>();
            middleware.Add(new DeviceUpdateMiddleware<AppState>(() => Mvx.Resolve<IDeviceUpdateManager>(), Mvx.Resolve<ILog>()).Dispatch);
            
            return middleware;
        }
    }
}
