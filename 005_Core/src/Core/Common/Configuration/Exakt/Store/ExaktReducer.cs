/*
 * Reduces ExaktState for the exakt device actions. Each handled action builds a new state from a
 * copy of the previous devices dictionary, so the previous state's dictionary is left unchanged.
 * Actions it does not handle return the previous state as it is. Because the set action reads an
 * existing entry, add must come before set and remove for each MAC address.
 */
namespace Core.Common.Configuration.Exakt.Store
{
    using System.Collections.Generic;
    using System.Linq;

    using global::Redux;

    using Core.Common.Redux;
    using Core.Common.Support.Extensions;

    using meldaTo;

    public class ExaktReducer
    {
        readonly ILog log;

        public ExaktReducer(ILog log)
        {
            this.log = log;
        }

        public ExaktState Reduce(ExaktState previousState, IAction action)
        {
            var state = previousState;

            switch (action)
            {
                // Startup discards every device entry and begins from an empty ExaktState.
                case PrepareForStartup prepare:
                    state = this.PrepareForStartup(previousState, prepare);
                    break;

                case VolkanoDeviceAdd volkanoDeviceAdd:
                    state = this.DeviceAdd(previousState, volkanoDeviceAdd);
                    break;

                case VolkanoDeviceSetExaktDevices volkanoDeviceSetExaktDevices:
                    state = this.SetExaktDevices(previousState, volkanoDeviceSetExaktDevices);
                    break;

                case VolkanoDeviceRemove volkanoDeviceRemove:
                    state = this.DeviceRemove(previousState, volkanoDeviceRemove);
                    break;
            }

            return state;
        }

        public ExaktState PrepareForStartup(ExaktState previousState, PrepareForStartup action) => new ExaktState();

        private ExaktState DeviceAdd(ExaktState previousState, VolkanoDeviceAdd action)
        {
            var devices = previousState.Devices.MutableCopy();

            // A new device starts with an empty list until its first set action arrives.
            var state = new DeviceExaktState(Enumerable.Empty<ExaktDevice>());

            // Add throws if the MAC address already has an entry, for example when
            // VolkanoDeviceAdd arrives twice with no remove between them.
            devices.Add(action.MacAddress, state);

            return new ExaktState(devices);
        }

        private ExaktState SetExaktDevices(ExaktState previousState, VolkanoDeviceSetExaktDevices action)
        {
            var devices = previousState.Devices.MutableCopy();

            // Reading through the indexer makes a set action for an unknown MAC address throw
            // KeyNotFoundException instead of creating an entry.
            var existing = devices[action.MacAddress];

            var state = new DeviceExaktState(action.ExaktDevices);

            devices[action.MacAddress] = state;

            return new ExaktState(devices);
        }

        private ExaktState DeviceRemove(ExaktState previousState, VolkanoDeviceRemove action)
        {
            var devices = previousState.Devices.MutableCopy();

            // Removing a MAC address that has no entry does nothing, but a new state object is
            // still returned.
            devices.Remove(action.MacAddress);

            return new ExaktState(devices);
        }
    }
}
