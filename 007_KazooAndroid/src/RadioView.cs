/*
 * Fragment for the radio section that only inflates the bound radio layout, with view model
 * binding done by BindingInflate.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using KazooAndroid.Base;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel))]
    [Register("uk.co.peldevio.kazoo.RadioView")]
    public class RadioView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // No parent view is passed, so the layout is not attached to a container here.
            return this.BindingInflate(Resource.Layout.radio, null);
        }
    }
}
