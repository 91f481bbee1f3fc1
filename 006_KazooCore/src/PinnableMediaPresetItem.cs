/*
 * Extends a media preset item with a pin command whose availability follows the pins manager's
 * state. A watcher on that state recomputes ShowCommandPin, raises its change, and refreshes the
 * command's can-execute check. Dispose stops the watcher, and does so only once.
 */
using System;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class PinnableMediaPresetItem : MediaPresetItem, IPinnableMediaPresetItem
    {
        private readonly MvxCommand commandPin;
        private readonly IDisposable watcherPinsAvailable;
        private bool disposed;

        public PinnableMediaPresetItem(IMediaPreset preset, Pins.IPinsManager pinsManager, Action<IMediaPreset> pinAction)
            : base(preset)
        {
            // The command runs the supplied pin action on this preset. It can execute only while
            // ShowCommandPin is true.
            commandPin = new MvxCommand(() => { pinAction(preset); }, () => ShowCommandPin);
            watcherPinsAvailable = pinsManager.State.CreateWatcher(state =>
            {
                // The state must report Available and the manager's CanPin must accept this
                // preset.
                ShowCommandPin = state.Available && pinsManager.CanPin(preset);
                RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ShowCommandPin"));
                commandPin.RaiseCanExecuteChanged();
            });
        }

        public bool ShowCommandPin
        {
            get;
            set;
        }

        public virtual IMvxCommand CommandPin
        {
            get
            {
                return commandPin;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The disposed flag means repeated Dispose calls release the watcher only once.
                if (!disposed)
                {
                    disposed = true;
                    watcherPinsAvailable.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
