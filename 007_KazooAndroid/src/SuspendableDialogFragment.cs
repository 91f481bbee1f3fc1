/*
 * Dialog fragment base that builds its dialog through the subclass's CreateDialogView. It suspends
 * and resumes a view model that implements ISuspendableViewModel in step with the fragment's pause
 * and resume. Saved state is passed to OnLoadInstanceState both on create and on view creation, so
 * overrides may receive it twice. On dismissal it notifies the presenter for tagged dialogs,
 * suspends the view model if the fragment is still resumed, and then drops the view model
 * reference.
 */
#region Using Directives
using System.Reactive.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views;

using Kazoo.Core.ViewModels.Preset;
using Kazoo.Core.ViewModels.Source;
#endregion

namespace KazooAndroid
{
	public abstract class SuspendableDialogFragment : MvxDialogFragment
    {
        #region Properties
        /// <summary>
        /// Resolved on every access. The cast throws if the registered presenter is not a
        /// FragmentPresenter.
        /// </summary>
        protected FragmentPresenter Presenter
        {
            get { return (FragmentPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>(); }
        }
        #endregion

        #region Construction and Initialisation
        protected abstract Dialog CreateDialogView(Bundle savedInstanceState);
        #endregion

        #region Overridden Methods
        protected virtual void OnLoadInstanceState(Bundle aState)
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                OnLoadInstanceState(savedInstanceState);
            }
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            if (savedInstanceState != null)
            {
                OnLoadInstanceState(savedInstanceState);
            }
            return view;
        }
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The binding context is set up before the subclass builds a dialog that may bind to
            // it.
            this.EnsureBindingContextIsSet();

            return CreateDialogView(savedInstanceState);
        }
        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            // Only dialogs shown with a tag are reported to the presenter.
            if (Tag != null)
            {
                Presenter.DialogDismissed(this);
            }

            // Suspends here only while still resumed; after OnPause has run, the view model has
            // already been suspended and is not suspended a second time.
            if (IsResumed)
            {
                OnSuspendViewModel();
            }

            ViewModel = null;
        }
        protected virtual void OnSuspendViewModel()
        {
            if (ViewModel is Kazoo.Core.ViewModels.Types.ISuspendableViewModel)
            {
                (ViewModel as Kazoo.Core.ViewModels.Types.ISuspendableViewModel).Suspend();
            }
        }
        protected virtual void OnResumeViewModel()
        {
            if (ViewModel is Kazoo.Core.ViewModels.Types.ISuspendableViewModel)
            {
                (ViewModel as Kazoo.Core.ViewModels.Types.ISuspendableViewModel).Resume();
            }
        }
        public override void OnResume()
        {
            base.OnResume();
            OnResumeViewModel();
        }
        public override void OnPause()
        {
            // Suspends before the base pause runs, the mirror image of OnResume, which resumes
            // after the base call.
            OnSuspendViewModel();
            base.OnPause();
        }
        #endregion

        #region Accessors
        public string ViewId { get; set; }
        #endregion
    }
}
