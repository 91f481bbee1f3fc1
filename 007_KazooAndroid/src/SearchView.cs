using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.SearchView")]
    public class SearchView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.SearchView, null);
            return view;
        }

        /// <summary>
        /// Focus and keyboard are requested once the activity exists, because the EditText is
        /// looked up through the activity, not the fragment's view.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var search = Activity.FindViewById<EditText>(Resource.Id.editText);
            search.RequestFocus();
            Activity.Window.SetSoftInputMode(SoftInput.StateVisible);
        }

        //When we resume, the input keyboard may have dismissed, but the search view EditText
        //is still focussed.  So if the keyboard is dismissed, we need to request focus on
        //the EditText so that we can call ShowSoftInput to bring up the keyboard again

        public override void OnResume()
        {
            base.OnResume();
            var search = Activity.FindViewById<EditText>(Resource.Id.editText);
            // The keyboard is only reopened when the search box is empty, so a user reading
            // existing results isn't interrupted.
            if (string.IsNullOrWhiteSpace(search.Text))
            {
                var imm = this.Context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                search.RequestFocus();
                imm.ShowSoftInput(search, Android.Views.InputMethods.ShowFlags.Implicit);
            }
        }
    }
}
