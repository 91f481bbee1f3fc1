/*
 * Pins snapshot view model extended with availability flags and separate counts of device pins and
 * account pins.
 */
using System.ComponentModel;
using Kazoo.Core.ViewModels.Types;
using CyreTro.Os.App;

namespace Kazoo.Core.Pins.ViewModels
{
    public interface IViewModelForPins : ISnapshotViewModel<IMediaPreset>, INotifyPropertyChanged
    {
        bool IsAvailable { get; }
        bool AccountPinsAvailable { get; }
        uint DevicePinCount { get; }
        uint AccountPinCount { get; }
    }
}
