/*
 * Fills the app settings tab with the app version, taken from the registered IAssemblyInfo, and
 * the Android release. It also wires the feed override text box so that the Done key hides the
 * keyboard and drops focus. The box is kept in a field so OnDestroyView can detach the editor
 * handler and release the box when the view goes away.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using CyreTro.Xen;
using MvvmCross.Platform;
using MvvmCross.Binding.Droid.BindingContext;
using Peldevio.Kazoo;
using Exception = System.Exception;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.SettingsAppTabView")]
    [MvxFragment(typeof(SettingsTabbedViewModel), Resource.Id.content_frame, addToBackStack:false, tabLayoutId:Resource.Id.SettingsTabs, Tag="SettingsApp")]
    public class SettingsAppTabView : SuspendableFragment
    {
        /// <summary>
        /// Set in OnCreateView and cleared in OnDestroyView, so it is null outside that span.
        /// </summary>
        private EditText feedOverride;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var settingsView = this.BindingInflate(Resource.Layout.SettingsAppView, null);
            TextView versionTextView = settingsView.FindViewById<TextView>(Resource.Id.VersionTextView);
            // The version comes from IAssemblyInfo resolved through the MvvmCross container, which
            // must have it registered before this view is created.
            versionTextView.Text =  string.Format(versionTextView.Context.Resources.GetString(Resource.String.version_format),
                                                    Mvx.Resolve<IAssemblyInfo>().Version);

            settingsView.FindViewById<TextView>(Resource.Id.AndroidVersion).Text = string.Format(Context.Resources.GetString(Resource.String.android_version_format), Build.VERSION.Release);
            
            feedOverride = settingsView.FindViewById<EditText>(Resource.Id.FeedOverride);
            // The handler stays attached until OnDestroyView removes it.
            feedOverride.EditorAction += new EventHandler<TextView.EditorActionEventArgs>(EditorAction);
            
            return settingsView;
        }

        private void EditorAction(object sender, TextView.EditorActionEventArgs args)
        {
            // Other editor actions, such as Next, are left unhandled so their default behaviour
            // runs.
            if(args.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                // Marking the event handled stops the default Done behaviour from also running.
                args.Handled = true;
                HideKeyboard();
                (sender as EditText)?.ClearFocus();   
            }
        }

        public override void OnDestroyView()
        {
            if (feedOverride != null)
            {
                // Removal works with a new delegate because delegates for the same instance method
                // on the same object compare equal.
                feedOverride.EditorAction -= new EventHandler<TextView.EditorActionEventArgs>(EditorAction);
                feedOverride = null;
            }
            
            base.OnDestroyView();
        }
        
        private void HideKeyboard()
        {
            // The input method manager needs the focused view's window token. With no activity or
            // no focused view, nothing is hidden.
            View view = Activity?.CurrentFocus;
            if (view != null)
            {
                // The pattern match also skips the call when the service is missing or is of
                // another type.
                if (Context.GetSystemService(Android.Content.Context.InputMethodService) is Android.Views.InputMethods.InputMethodManager inputMethodManager)
                {
                    // NotAlways hides the keyboard unless it was shown with the forced flag.
                    inputMethodManager.HideSoftInputFromWindow(view.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
                }
            }
        }
    }
}
