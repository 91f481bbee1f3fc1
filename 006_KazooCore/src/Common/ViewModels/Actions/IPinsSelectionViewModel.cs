/*
 * Contract for a view model that lets the user pin one media item to a slot. It combines the pins
 * snapshot with property-change notification and MvvmCross commands, and supplies the wording for
 * a dialog that names the pin about to be replaced.
 */
using System.ComponentModel;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;
using System;
using Kazoo.Core.Pins.ViewModels;
using Kazoo.Core.Models;

namespace Kazoo.Core.Common.ViewModels.Actions
{
    public interface IPinsSelectionViewModel : IViewModelForPins, ISnapshotViewModel<IMediaPreset>, INotifyPropertyChanged, IMvxViewModel, IDisposable
    {
        bool CanPinToDevice { get; }
        bool CanPinToAccount { get; }

        IMediaMetadata MediaToPin { get; }

        IMvxCommand CommandCancel { get; }
        IMvxCommand<uint> CommandPinSelect { get; }

        string GetReplaceDialogTitle();
        string GetReplaceDialogText(IMediaPreset pinToReplace);
        string GetCancelDialogOptionText();
        string GetReplaceDialogOptionText();

        /// <summary>
        /// CanShufflePinItem says whether shuffle is offered for this item, and ShufflePinItem
        /// holds the user's settable choice.
        /// </summary>
        bool CanShufflePinItem { get; }
        bool ShufflePinItem { get; set; }
    }
}
