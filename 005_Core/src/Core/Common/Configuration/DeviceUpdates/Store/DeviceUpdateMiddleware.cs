/*
 * Store middleware that turns UpdatableDevicePerformUpdate actions into calls to the device update
 * manager and stops them there, passing every other action to the next dispatcher unchanged.
 */
using Redux;
using meldaTo;
using System;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class DeviceUpdateMiddleware<TState>
    {
        /// <summary>
        /// The factory is not called until the first perform-update action arrives, and later
        /// actions reuse the same manager.
        /// </summary>
        private readonly Lazy<IDeviceUpdateManager> deviceUpdateManager;
        private readonly ILog log;

        public DeviceUpdateMiddleware(Func<IDeviceUpdateManager> managerFactory, ILog log)
        {
            this.deviceUpdateManager = new Lazy<IDeviceUpdateManager>(managerFactory);
            this.log = log;
        }

        public Func<Dispatcher, Dispatcher> Dispatch(IStore<TState> store) => next => new Dispatcher(action =>
        {
            // The action is not passed to next, so reducers never see it; the dispatcher returns
            // it to the caller instead.
            if (action is UpdatableDevicePerformUpdate performUpdate)
            {
                this.PerformUpdate(performUpdate);
                return performUpdate;
            }

            return next(action);
        });

        private void PerformUpdate(UpdatableDevicePerformUpdate action)
        {
            // Each MAC is tried on its own: if the first is already updating, its exception is
            // logged and the next one still starts.
            foreach (string macAddress in action.MacAddresses)
            {
                try
                {
                    deviceUpdateManager.Value.UpdateDevice(macAddress);
                }
                catch (Exception e)
                {
                    log.With("DeviceUpdateMiddleware", "PerformUpdate").Write($"UpdateDevice for device {macAddress} failed.", e);
                }
            }
        }
    }
}
