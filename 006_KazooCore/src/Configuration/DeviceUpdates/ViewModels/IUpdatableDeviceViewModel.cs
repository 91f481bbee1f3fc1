/*
 * Read-only view of one device that offers an update. It holds identity and display fields,
 * availability, the target firmware version, any Exakt updates and a Konfig compatibility warning
 * flag, with its state taken from EUpdatableDeviceViewModelState.
 */
using System.Collections.Generic;
using Core.Common.Configuration.DeviceUpdates.Store;

namespace Kazoo.Core.Configuration.DeviceUpdates.ViewModels
{
    public interface IUpdatableDeviceViewModel
    {
        string MacAddress { get; }
        string ProductId { get; }
        string RoomName { get; }
        string DeviceName { get; }
        string ModelName { get; }
        string ProductImage { get; }
        bool IsDeviceAvailable { get; }

        string NewFirmwareVersion { get; }

        bool ShowKonfigExaktCompatibilityWarning { get; }
        IEnumerable<ExaktUpdate> ExaktUpdates { get; }
        EUpdatableDeviceViewModelState ViewModelState { get; }
    }
}
