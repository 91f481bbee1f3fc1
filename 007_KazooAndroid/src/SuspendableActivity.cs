/*
 * Base activity that ties view-model suspension to the Android lifecycle and routes the hardware
 * volume keys to a VolumeViewModel. An ISuspendableViewModel is resumed after OnResume and
 * suspended before OnPause. The volume view model lives from OnCreate until OnDestroy disposes and
 * clears it. Back presses are reported to the shared FragmentPresenter before the base handles
 * them.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform;
using Android.Support.V4.App;
using Kazoo.Core;
using Kazoo.Core.ViewModels.Types;

namespace KazooAndroid
{
    /// <summary>
    /// Base class for all android activities across the kazoo framework.
    /// </summary>
    public class SuspendableActivity : MvxAppCompatActivity
    {
        /// <summary>
        /// Resolved again on every access; the registered presenter must be a FragmentPresenter or
        /// the cast throws.
        /// </summary>
        protected FragmentPresenter Presenter => (FragmentPresenter)Mvx.Resolve<MvvmCross.Droid.Views.IMvxAndroidViewPresenter>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The instance is created only when absent, so it is never replaced while one exists.
            if (iHardwareButtonsVolumeVM == null)
            {
                iHardwareButtonsVolumeVM = new VolumeViewModel(Mvx.Resolve<IModel>());
            }
        }

        protected virtual void OnSuspendViewModel()
        {
            if (ViewModel is ISuspendableViewModel)
            {
                (ViewModel as ISuspendableViewModel).Suspend();
            }
        }

        protected virtual void OnResumeViewModel()
        {
            if (ViewModel is ISuspendableViewModel)
            {
                (ViewModel as ISuspendableViewModel).Resume();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnResumeViewModel();
        }

        protected override void OnPause()
        {
            OnSuspendViewModel();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            if (iHardwareButtonsVolumeVM != null)
            {
                iHardwareButtonsVolumeVM.Dispose();
                iHardwareButtonsVolumeVM = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Returning true consumes the key, so the system's own volume handling is skipped. Other
        /// keys, and every key once OnDestroy has cleared the view model, fall through to the base.
        /// </summary>
        public override bool OnKeyDown(Keycode aKeyCode, KeyEvent e)
        {
            if (iHardwareButtonsVolumeVM != null)
            {
                if(aKeyCode == Keycode.VolumeDown)
                {
                    iHardwareButtonsVolumeVM.CommandDecrement.Execute(null);
                    return true;
                }
                else if(aKeyCode == Keycode.VolumeUp)
                {
                    iHardwareButtonsVolumeVM.CommandIncrement.Execute(null);
                    return true;
                }
            }

            return base.OnKeyDown(aKeyCode, e);
        }

        public override void OnBackPressed()
        {
            // The presenter is told first, since the base call may finish the activity.
            Presenter.ActivityClosing(this);
            base.OnBackPressed();
        }

        private VolumeViewModel iHardwareButtonsVolumeVM;
    }
}
