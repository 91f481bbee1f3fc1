/*
 * Drives the volume indicator for the current room. A converter prints the uint volume as text,
 * and two concrete subclasses differ only in which volume view model Open shows. The base class
 * builds a ZoneVolumeControllers for each room and uses the first controller in its volume list.
 * It watches that controller's HasVolume and, while that is true, its Mute and Volume, copying
 * each into a field and raising change notifications. Watchers are nested in three layers: room,
 * volume list, has-volume. A change at any layer disposes the layers below it and resets volume,
 * mute and state to their empty values.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class VolumeValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<uint, string>
    {
        protected override string Convert(uint value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Plain decimal text, ignoring culture and parameter; for example, 42 becomes "42".
            return value.ToString();
        }
    }

    public class VolumeControlFooterViewModel : VolumeControlViewModelBase
    {
        public VolumeControlFooterViewModel(IModel aModel) : base(aModel)
        {
        }
        /// <summary>
        /// The footer control opens VolumeViewModel; the fullscreen control opens
        /// VolumeFullscreenViewModel.
        /// </summary>
        protected override void Open()
        {
            ShowViewModel<VolumeViewModel>();
        }
    }

    public class VolumeControlFullscreenViewModel : VolumeControlViewModelBase
    {
        public VolumeControlFullscreenViewModel(IModel aModel) : base(aModel)
        {
        }

        protected override void Open()
        {
            ShowViewModel<VolumeFullscreenViewModel>();
        }
    }

    public abstract class VolumeControlViewModelBase : SuspendableMvxViewModel, IDisposable, IModalViewModel
    {
        private readonly IModel iModel;
        private readonly IDisposable iWatcher;
        private bool iHasVolume;
        private IDisposable iVolumeControllersWatcher;
        private IDisposable iHasVolumeWatcher;
        private ZoneVolumeControllers iController;
        private IDisposable iMuteWatcher;
        private bool iMute;
        private IDisposable iVolumeWatcher;
        private uint iVolume;
        private EVolumeState iVolumeState;
        private bool disposed;

        public VolumeControlViewModelBase(IModel aModel)
        {
            iModel = aModel;
            // Starts as unavailable until a controller reports that it has volume.
            iVolumeState = EVolumeState.EVS_Unavailable;
            iWatcher = aModel.Room.CreateWatcher(UpdateRoom);
        }

        protected abstract void Open();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag makes a second Dispose call do nothing; controllers go before the room
                // watcher.
                if (!disposed)
                {
                    disposed = true;
                    DisposeExistingController();
                    iWatcher.Dispose();
                }
            }
            
        }

        public bool Mute
        {
            get
            {
                return iMute;
            }
        }
        public uint Volume
        {
            get
            {
                return iVolume;
            }
        }
        public bool HasVolume
        {
            get
            {
                return iHasVolume;
            }
        }
        public EVolumeState VolumeState
        {
            get
            {
                return iVolumeState;
            }
        }

        public ICommand CommandOpen
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Open is called only while the room's volume controller reports that it has
                    // volume.
                    if (iHasVolume)
                    {
                        Open();
                    }
                });
            }
        }

        private void UpdateRoom(IModelRoom aModelRoom)
        {
            // The old controller and its watchers go first, and HasVolume is cleared before any
            // new controller exists.
            DisposeExistingController();
            iHasVolume = false;
            RaisePropertyChanged(() => HasVolume);

            if (aModelRoom.Room != null)
            {
                // One ZoneVolumeControllers per room, built on the model's watchable thread; it is
                // disposed in DisposeExistingController.
                iController = new ZoneVolumeControllers(iModel.WatchableThread, aModelRoom.Room);
                iVolumeControllersWatcher = iController.Volumes.CreateWatcher((z) =>
                {
                    // Every change to the volume list first clears the values and subscriptions
                    // tied to the previous first controller.
                    SetEmptyVolumeProperties();
                    DisposeExistingVolumePropertyWatchers();
                    DisposeHasVolumeWatcher();

                    // With an empty list nothing is subscribed, so volume, mute and state keep
                    // their empty values.
                    if (z.Any())
                    {
                        // Only the first controller in the list drives these properties.
                        IVolumeController c = z.ElementAt(0);

                        iHasVolumeWatcher = c.HasVolume.CreateWatcher((hasVolume) =>
                        {
                            // Drops any Mute and Volume watchers from an earlier report, so a
                            // repeated true does not subscribe twice.
                            DisposeExistingVolumePropertyWatchers();

                            if (hasVolume)
                            {
                                iVolumeState = EVolumeState.EVS_Available;
                                RaisePropertyChanged(() => VolumeState);

                                iMuteWatcher = c.Mute.CreateWatcher((m) =>
                                {
                                    // Muted takes priority in the state. For example, m true gives
                                    // EVS_Muted, and m false gives EVS_Available.
                                    iVolumeState = m ? EVolumeState.EVS_Muted : EVolumeState.EVS_Available;
                                    RaisePropertyChanged(() => VolumeState);
                                    
                                    iMute = m;
                                    RaisePropertyChanged(() => Mute);
                                });

                                iVolumeWatcher = c.Volume.CreateWatcher((v) =>
                                {
                                    iVolume = v;
                                    RaisePropertyChanged(() => Volume);
                                });
                            }
                            else
                            {
                                // Losing volume resets state, mute and volume; the property
                                // watchers were already disposed above.
                                SetEmptyVolumeProperties();
                            }

                            // HasVolume is raised after the property watchers are in place, for
                            // both true and false.
                            iHasVolume = hasVolume;
                            RaisePropertyChanged(() => HasVolume);
                        });
                    }
                });
            }
        }

        private void DisposeExistingController()
        {
            // Teardown runs innermost first: values, Mute and Volume watchers, the has-volume
            // watcher, the list watcher, and finally the controller.
            SetEmptyVolumeProperties();
            DisposeExistingVolumePropertyWatchers();
            DisposeHasVolumeWatcher();

            if (iVolumeControllersWatcher != null)
            {
                iVolumeControllersWatcher.Dispose();
                iVolumeControllersWatcher = null;
            }

            if (iController != null)
            {
                iController.Dispose();
                iController = null;
            }
        }

        private void SetEmptyVolumeProperties()
        {
            // Notifications are raised even when a value does not change.
            iVolumeState = EVolumeState.EVS_Unavailable;
            RaisePropertyChanged(() => VolumeState);

            iMute = false;
            RaisePropertyChanged(() => Mute);

            iVolume = 0;
            RaisePropertyChanged(() => Volume);
        }

        private void DisposeExistingVolumePropertyWatchers()
        {
            if (iMuteWatcher != null)
            {
                iMuteWatcher.Dispose();
                iMuteWatcher = null;
            }

            if (iVolumeWatcher != null)
            {
                iVolumeWatcher.Dispose();
                iVolumeWatcher = null;
            }
        }

        private void DisposeHasVolumeWatcher()
        {
            if (iHasVolumeWatcher != null)
            {
                iHasVolumeWatcher.Dispose();
                iHasVolumeWatcher = null;
            }
        }
    }
}
