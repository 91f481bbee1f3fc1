/*
 * Combines the device-update and Exakt slice reducers into one root reducer. For each action it
 * builds a new AppState from each reducer's result on its own slice. Create wires both reducers to
 * the same log.
 */
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Configuration.Exakt.Store;
using Redux;

namespace Kazoo.Core.Redux
{
    internal class AppReducer
    {
        private readonly DeviceUpdateReducer deviceUpdateReducer;
        private readonly ExaktReducer exaktReducer;

        public AppReducer(DeviceUpdateReducer deviceUpdateReducer, ExaktReducer exaktReducer)
        {
            this.deviceUpdateReducer = deviceUpdateReducer;
            this.exaktReducer = exaktReducer;
        }

        public AppState RootReducer(AppState state, IAction action) => new AppState
        (
            deviceUpdates: deviceUpdateReducer.Reduce(state.DeviceUpdates, action),
            exakt: exaktReducer.Reduce(state.Exakt, action)
        );

        public static AppReducer Create(meldaTo.ILog log)
        {
            return new AppReducer
            (
                deviceUpdateReducer: new DeviceUpdateReducer(log),
                exaktReducer: new ExaktReducer(log)
            );
        }
    }
}
