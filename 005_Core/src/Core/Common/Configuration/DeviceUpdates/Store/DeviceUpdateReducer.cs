/*
 * Builds the device-update part of the store state from device actions, keyed by MAC address.
 * Reduce picks a handler by action type and returns the previous state for any other action. Each
 * handler takes the dictionary from MutableCopy, changes at most one entry and wraps the result in
 * a new DeviceUpdateState. A DeviceState is rebuilt positionally as product information,
 * supports-updating, availability, check status, pending update and worker status, replacing only
 * the field the action carries.
 */
using teldaBex.DeviceUpdates;
using Redux;
using System.Collections.Generic;
using Core.Common.Redux;
using Core.Common.Support.Extensions;
using meldaTo;

namespace Core.Common.Configuration.DeviceUpdates.Store
{
    public class DeviceUpdateReducer
    {
        private readonly ILog log;

        public DeviceUpdateReducer(ILog log)
        {
            this.log = log;
        }

        public DeviceUpdateState Reduce(DeviceUpdateState previousState, IAction action)
        {
            var result = previousState;

            // Any action not listed leaves result as the same previous state instance.
            switch (action)
            {
                case PrepareForStartup a: result = this.PrepareForStartup(previousState, a); break;
                case UpdatableDeviceAdd a: result = this.DeviceAdd(previousState, a); break;
                case UpdatableDeviceSetAvailablity a: result = this.SetAvailability(previousState, a); break;
                case UpdatableDeviceSetSupportsUpdate a: result = this.SetSupportsUpdate(previousState, a); break;
                case UpdatableDeviceSetProductInformation a: result = this.SetProductInformation(previousState, a); break;
                case UpdatableDeviceRemove a: result = this.DeviceRemove(previousState, a); break;
                case UpdatableDeviceSetUpdateCheckStatus a: result = this.SetUpdateCheckState(previousState, a); break;
                case UpdatableDeviceSetNewUpdateInformation a: result = this.SetNewUpdateInformation(previousState, a); break;
                case UpdatableDeviceSetUpdateWorkerStatus a: result = this.SetUpdateWorkerStatus(previousState, a); break;
            }

            return result;
        }

        /// <summary>
        /// Discards every device entry, returning an empty state whatever came before.
        /// </summary>
        public DeviceUpdateState PrepareForStartup(DeviceUpdateState previousState, PrepareForStartup action)
        {
            return new DeviceUpdateState();
        }

        private DeviceUpdateState DeviceAdd(DeviceUpdateState previousState, UpdatableDeviceAdd action)
        {
            var newDevices = previousState.Devices.MutableCopy();
            // Until we know the real status of the device we cautiosly prohibit the user from updating a device.
            var deviceState = new DeviceState(new ProductInformationState(), false, false, EUpdateCheckStatus.Unknown, null, EUpdateWorkerStatus.Idle);
            newDevices.Add(action.MacAddress, deviceState);

            return new DeviceUpdateState(newDevices);
        }

        private DeviceUpdateState SetSupportsUpdate(DeviceUpdateState previousState, UpdatableDeviceSetSupportsUpdate action)
        {
            var newDevices = previousState.Devices.MutableCopy();
            // Unknown devices are ignored, as in the handlers below.
            if (!newDevices.ContainsKey(action.MacAddress))
            {
                return new DeviceUpdateState(newDevices);
            }

            var device = newDevices[action.MacAddress];
            // Only the second argument changes; the other five are carried over from the stored
            // entry in their positional order.
            var newDeviceState = new DeviceState(device.ProductInformation, action.SupportsUpdate, device.IsAvailable, device.UpdateCheckStatus, device.PendingUpdateState, device.UpdateWorkerStatus);

            newDevices[action.MacAddress] = newDeviceState;

            return new DeviceUpdateState(newDevices);
        }

        private DeviceUpdateState SetAvailability(DeviceUpdateState previousState, UpdatableDeviceSetAvailablity action)
        {
            var newDevices = previousState.Devices.MutableCopy();
            // Unknown devices are ignored, so availability before the add or after removal changes
            // nothing.
            if (!newDevices.ContainsKey(action.MacAddress))
            {
                return new DeviceUpdateState(newDevices);
            }

            var device = newDevices[action.MacAddress];
            var newDeviceState = new DeviceState(device.ProductInformation, device.SupportsUpdating, action.IsAvailable, device.UpdateCheckStatus, device.PendingUpdateState, device.UpdateWorkerStatus);

            newDevices[action.MacAddress] = newDeviceState;

            return new DeviceUpdateState(newDevices);
        }

        private DeviceUpdateState DeviceRemove(DeviceUpdateState previousState, UpdatableDeviceRemove action)
        {
            var newDevices = previousState.Devices.MutableCopy();
            // Unlike the setters, remove has no presence check, and it returns a new state either
            // way.
            newDevices.Remove(action.MacAddress);

            return new DeviceUpdateState(newDevices);
        }
        private DeviceUpdateState SetProductInformation(DeviceUpdateState previousState, UpdatableDeviceSetProductInformation action)
        {
            var newDevices = previousState.Devices.MutableCopy();

            // A product-information action for an unknown MAC, such as one arriving after the
            // remove, leaves the devices unchanged but still yields a new state object.
            if (newDevices.ContainsKey(action.MacAddress))
            {
                var device = newDevices[action.MacAddress];
                // ProductInformationState takes the UDN before the product id, the reverse of the
                // action's constructor order, so the arguments here must be matched by meaning,
                // not by position.
                var newProductInformation = new ProductInformationState(
                    action.Udn,
                    action.ProductId,
                    action.RoomName,
                    action.DeviceName,
                    action.ModelName,
                    action.ProductImage,
                    action.CurrentSoftwareVersion);

                var newDeviceState = new DeviceState(newProductInformation, device.SupportsUpdating, device.IsAvailable, device.UpdateCheckStatus, device.PendingUpdateState, device.UpdateWorkerStatus);

                newDevices[action.MacAddress] = newDeviceState;
            }

            return new DeviceUpdateState(newDevices);
        }
        private DeviceUpdateState SetUpdateCheckState(DeviceUpdateState previousState, UpdatableDeviceSetUpdateCheckStatus action)
        {
            var newDevices = previousState.Devices.MutableCopy();

            if (newDevices.ContainsKey(action.MacAddress))
            {
                var device = newDevices[action.MacAddress];

                newDevices[action.MacAddress] = new DeviceState(device.ProductInformation, device.SupportsUpdating, device.IsAvailable, action.UpdateCheckStatus, device.PendingUpdateState, device.UpdateWorkerStatus);
            }

            return new DeviceUpdateState(newDevices);
        }

        private DeviceUpdateState SetNewUpdateInformation(DeviceUpdateState previousState, UpdatableDeviceSetNewUpdateInformation action)
        {
            var newDevices = previousState.Devices.MutableCopy();

            if (newDevices.ContainsKey(action.MacAddress))
            {
                var device = newDevices[action.MacAddress];
                // The update list is stored as the action's sequence and is not enumerated here.
                var pendingUpdateState = new PendingUpdateState(action.NewFirmwareVersion, action.ReleaseDate, action.ExaktUpdates);

                newDevices[action.MacAddress] = new DeviceState(device.ProductInformation, device.SupportsUpdating, device.IsAvailable, device.UpdateCheckStatus, pendingUpdateState, device.UpdateWorkerStatus);
            }

            return new DeviceUpdateState(newDevices);
        }

        private DeviceUpdateState SetUpdateWorkerStatus(DeviceUpdateState previousState, UpdatableDeviceSetUpdateWorkerStatus action)
        {
            var newDevices = previousState.Devices.MutableCopy();

            if (newDevices.ContainsKey(action.MacAddress))
            {
                var device = newDevices[action.MacAddress];

                // DeviceUpdateManager sends Updating when an update starts and the final status
                // when the task ends; if the device was removed in between, that final status is
                // dropped by the presence check.
                newDevices[action.MacAddress] = new DeviceState(device.ProductInformation, device.SupportsUpdating, device.IsAvailable, device.UpdateCheckStatus, device.PendingUpdateState, action.UpdateWorkerStatus);
            }

            return new DeviceUpdateState(newDevices);
        }
    }
}
