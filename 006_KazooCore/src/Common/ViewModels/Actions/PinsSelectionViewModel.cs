using System;
using System.Globalization;
using Kazoo.Core.Models;
using Kazoo.Core.Pins;
using Kazoo.Core.Pins.ViewModels;
using Kazoo.Core.ValueConverters;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.Common.ViewModels.Actions
{
    /// <summary>
    /// Interface for the Pins selection view params.
    /// </summary>
    public interface IPinsSelectionViewModelParams : INavigationParameters
    {
        /// <summary>
        /// Gets or sets the datum that this view model will be created for.
        /// </summary>
        IMediaDatum DatumToPin { get; set; }

        /// <summary>
        /// Gets or sets the preset that this view model will be created for.
        /// </summary>
        IMediaPreset PresetToPin { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is for a datum.
        /// </summary>
        bool IsDatum { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is for a preset.
        /// </summary>
        bool IsPreset { get; }
    }

    /// <summary>
    /// Parameters consumed by the PinsSelection view model.
    /// </summary>
    public class PinsSelectionViewModelParams : NavigationParameters, IPinsSelectionViewModelParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PinsSelectionViewModelParams"/> class.
        /// </summary>
        public PinsSelectionViewModelParams()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PinsSelectionViewModelParams"/> class.
        /// </summary>
        /// <param name="datum">The datum that this view model will be created for.</param>
        public PinsSelectionViewModelParams(IMediaDatum datum)
        {
            // Only one of DatumToPin and PresetToPin is expected to be set. If both are, the view
            // model treats the item as a datum.
            DatumToPin = datum;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PinsSelectionViewModelParams"/> class.
        /// </summary>
        /// <param name="preset">The preset that this view model will be created for.</param>
        public PinsSelectionViewModelParams(IMediaPreset preset)
        {
            PresetToPin = preset;
        }

        /// <summary>
        /// Gets or sets the datum that this view model will be created for.
        /// </summary>
        public IMediaDatum DatumToPin { get; set; }

        /// <summary>
        /// Gets or sets the preset that this view model will be created for.
        /// </summary>
        public IMediaPreset PresetToPin { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is for a datum.
        /// </summary>
        public bool IsDatum => DatumToPin is not null;

        /// <summary>
        /// Gets a value indicating whether this instance is for a preset.
        /// </summary>
        public bool IsPreset => PresetToPin is not null;
    } // PinsSelectionViewModelParams

    /// <summary>
    /// Provides a view model for pins selection screen.
    /// </summary>
    public class PinsSelectionViewModel : SnapshotViewModel<IMediaPreset, PinsSelectionViewModelParams>, IPinsSelectionViewModel, IViewModelForPins
    {
        /// <summary>
        /// kSourceId is not read anywhere in this class.
        /// </summary>
        private const string kSourceId = "pins-selection";

        private readonly ITagManager tagManager;
        private readonly IPinsManager pinsManager;

        private const int kPageSize = 20;
        private const int kCacheSize = 20;

        private readonly IDisposable pinsSnapshotWatcher;
        private readonly IPinsController pinsController;
        private readonly IDisposable pinsWatcher;

        private bool shuffleItem;
        private bool isAvailable;
        private bool canPinToDevice;
        private bool canPinToAccount;
        private bool accountPinsAvailable;

        private SnapshotPager<IMediaPreset> pager;
        private VirtualSnapshot<IMediaPreset> virtualSnapshot;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PinsSelectionViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public PinsSelectionViewModel(IModel model)
            : base(model)
        {
            tagManager = new TagManager();
            pinsManager = model.PinsManager;

            canPinToDevice = false;
            canPinToAccount = false;

            // The pins watchers are created in the constructor, before OnInitialised sets the
            // media, so their first callbacks may see MediaToPin as null.
            pinsSnapshotWatcher = pinsManager.Snapshot.CreateWatcher(SnapshotChanged);
            pinsController = new PinsController(pinsManager);
            pinsWatcher = pinsManager.State.CreateWatcher(UpdateViewModel);

            CommandPinSelect = new MvxCommand<uint>(
                delegate (uint selectedIndex)
                {
                    // Pins the chosen media at the given slot, then closes the screen. The command
                    // can run only while the pins feature is available.
                    pinsController.SetPin(selectedIndex, MediaToPin, ShufflePinItem);
                    CloseActions();
                },
                delegate { return IsAvailable; });

            CommandCancel = new MvxCommand(CloseActions);
        }

        /// <inheritdoc/>
        protected override void OnInitialised()
        {
            base.OnInitialised();

            // The datum takes priority when both parameters are set, matching MediaToPin.
            if(Parameters.IsDatum)
            {
                DatumToPin = Parameters.DatumToPin;
            }
            else if(Parameters.IsPreset)
            {
                PresetToPin = Parameters.PresetToPin;
            }

            ShufflePinItem = false;
            CanShufflePinItem = pinsController.CanShuffle(MediaToPin);
            UpdateCanPin();
        }

        /// <summary>
        /// Rebuilds the pager and virtual snapshot for each new snapshot, disposing the previous
        /// pair first so old pages and watchers are released.
        /// </summary>
        private void SnapshotChanged(IWatchableSnapshot<IMediaPreset> snapshot)
        {
            virtualSnapshot?.Dispose();
            pager?.Dispose();

            pager = new SnapshotPager<IMediaPreset>(
               Model.WatchableThread,
               snapshot,
               kPageSize,
               kCacheSize,
               () => { Do.Assert(false, "PinsSelectionViewModel: snapshot pager was given a null preset"); return null; },
               _ => { });

            virtualSnapshot = new VirtualSnapshot<IMediaPreset>(
               Model.WatchableThread,
               pager,
               Model.Log,
               ex => { });

            UpdateSnapshot(virtualSnapshot);
        }

        /// <inheritdoc/>
        public override bool IsRoot => false;

        /// <summary>
        /// Gets the device pin count.
        /// </summary>
        public uint DevicePinCount { get; private set; }

        /// <summary>
        /// Gets the account pin count.
        /// </summary>
        public uint AccountPinCount { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance can pin to device.
        /// </summary>
        public bool CanPinToDevice => IsAvailable && canPinToDevice;

        /// <summary>
        /// Gets a value indicating whether this instance can pin to account.
        /// </summary>
        public bool CanPinToAccount => isAvailable && AccountPinsAvailable && canPinToAccount;

        /// <summary>
        /// Gets a value indicating whether pins feature module is available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
            private set
            {
                // Both derived properties depend on availability, so they are raised only when
                // availability actually changes.
                if(SetProperty(ref isAvailable, value))
                {
                    RaisePropertyChanged("CanPinToDevice");
                    RaisePropertyChanged("CanPinToAccount");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether account pins are available , for example
        /// UPnP only source types can't be set to account pin as the device can't actually play these after reboot.
        /// </summary>
        public bool AccountPinsAvailable
        {
            get
            {
                return accountPinsAvailable;
            }
            private set
            {
                if(SetProperty(ref accountPinsAvailable, value))
                {
                    RaisePropertyChanged("CanPinToAccount");
                }
            }
        }

        /// <inheritdoc/> 
        public bool CanShufflePinItem { get; private set; }

        /// <inheritdoc/> 
        public bool ShufflePinItem
        {
            get
            {
                return shuffleItem;
            }
            set
            {
                SetProperty(ref shuffleItem, value);
            }
        }

        /// <inheritdoc/>
        public IMediaDatum DatumToPin { get; private set; }

        /// <inheritdoc/>
        public IMediaPreset PresetToPin { get; private set; }

        /// <inheritdoc/>
        public IMediaMetadata MediaToPin => (Parameters.IsDatum) ? (IMediaMetadata)DatumToPin : PresetToPin;

        /// <summary>
        /// Gets the command to close the pins selection view when cancelled.
        /// </summary>
        public IMvxCommand CommandCancel { get; private set; }

        /// <summary>
        /// Gets the command to set the items as pins in the selected position.
        /// </summary>
        public IMvxCommand<uint> CommandPinSelect { get; private set; }

        private void CloseActions()
        {
            Close();
        }

        /// <summary>
        /// Called for every pins state change. Counts drop to zero while the feature is
        /// unavailable, and the snapshot is rebuilt each time.
        /// </summary>
        private void UpdateViewModel(PinsState pinsState)
        {
            IsAvailable = pinsState.Available;
            AccountPinsAvailable = pinsState.AccountPinsAvailable;

            if(isAvailable)
            {
                // Counts are the device and account maximums from the pins state, not the current
                // number of pins.
                DevicePinCount = pinsState.CountState.DeviceMax;
                AccountPinCount = pinsState.CountState.AccountMax;
            }
            else
            {
                DevicePinCount = 0;
                AccountPinCount = 0;
            }

            UpdateCanPin();

            SnapshotChanged(pinsManager.Snapshot.Value);
        }

        /// <summary>
        /// What can be pinned where, for the pins state and the media to pin (none before
        /// OnInitialised sets it).
        /// </summary>
        private void UpdateCanPin()
        {
            // These fields are recomputed for the current media and the CanPinTo properties are
            // raised so bound views see the new values.
            canPinToDevice = pinsController.CanPinToDevice(MediaToPin);
            canPinToAccount = pinsController.CanPinToAccount(MediaToPin);
            RaisePropertyChanged("CanPinToDevice");
            RaisePropertyChanged("CanPinToAccount");
        }

        /// <inheritdoc/>
        public string GetReplaceDialogTitle()
        {
            var localizer = Mvx.Resolve<ILocalisedTextProvider>();
            return localizer.Text("replace_pin", "Replace Pin");
        }

        /// <inheritdoc/>
        public string GetReplaceDialogText(IMediaPreset pinToReplace)
        {
            var titleConverter = new PinTitleValueConverter(tagManager);
            var pinToReplaceTitle = (string) titleConverter.Convert(pinToReplace, typeof(string), null, CultureInfo.CurrentCulture);
            var pinToCreateTitle = (string) titleConverter.Convert(MediaToPin, typeof(string), null, CultureInfo.CurrentCulture);
            var localizer = Mvx.Resolve<ILocalisedTextProvider>();
            var messageFormat = localizer.Text("replace_pin_confirmation_body", "Replace pin body format");
            // The localised format takes {0} for the existing pin title and {1} for the new one. A
            // format with other placeholders would make string.Format throw.
            return string.Format(messageFormat, pinToReplaceTitle, pinToCreateTitle);
        }

        /// <inheritdoc/>
        public string GetCancelDialogOptionText()
        {
            var localizer = Mvx.Resolve<ILocalisedTextProvider>();
            return localizer.Text("cancel", "Replace Pin Dialog ~~ Cancel Option");
        }

        /// <inheritdoc/>
        public string GetReplaceDialogOptionText()
        {
            var localizer = Mvx.Resolve<ILocalisedTextProvider>();
            return localizer.Text("replace", "Replace Pin Dialog ~~ Replace Option");
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The guard makes repeated Dispose calls release the watchers and controller only
                // once, while the base Dispose is still called each time.
                if(!disposed)
                {
                    disposed = true;

                    virtualSnapshot?.Dispose();
                    virtualSnapshot = null;

                    pager?.Dispose();
                    pager = null;

                    pinsSnapshotWatcher.Dispose();
                    pinsWatcher.Dispose();
                    pinsController.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
