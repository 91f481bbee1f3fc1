/*
 * Pins screen contract built on the shared pins snapshot. In edit mode, index entries are selected
 * and deselected and then deleted or swapped together, with a count of the pins marked for
 * deletion. Pins are selected through CommandSelectPin, and shuffle is read and toggled per pin.
 * It also carries room availability, unavailability texts, device and account pin limits, and
 * flags for the cloud connection and the account-pins feature.
 */
using System.ComponentModel;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core.Pins.ViewModels
{
    public interface IPinsViewModel : IViewModelForPins, ISnapshotViewModel<IMediaPreset>,
        INotifyPropertyChanged, IMvxViewModel
    {
        bool EditMode { get; }
        int NumberToDelete { get; }

        IMvxCommand<bool> CommandSetEditMode { get; }
        IMvxCommand<IMediaPreset> CommandSelectPin { get; }

        bool IsShuffleEnabled(IMediaPreset pin);
        IMvxCommand<PinShuffleTogglePayload> CommandToggleShuffle { get; }

        IMvxCommand<PinSwapEntry> CommandIndexSelected { get; }
        IMvxCommand<PinSwapEntry> CommandIndexDeselected { get; }
        IMvxCommand CommandDeleteSelected { get; }
        IMvxCommand CommandSwapSelected { get; }

        bool HasRoom { get; }

        string UnavailabilityHeader { get; }
        string UnavailabilityMessage { get; }

        uint DevicePinsMax { get; }
        uint AccountPinsMax { get; }
        bool CloudConnected { get; }
        bool AccountPinsFeatureEnabled { get; }
    }
}
