/*
 * Fragment for the KazooViewModel that inflates the inputs layout through MvvmCross binding
 * inflation, so bindings in that layout resolve against the fragment's binding context.
 */
using Android.Runtime;
using Android.OS;
using Android.Views;
using KazooAndroid.Controls;
using Kazoo.Core;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.InputsView")]
    [MvxFragment(typeof(KazooViewModel), 0)]
    public class InputsView : SuspendableFragment
    {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded, and only the bound layout is returned.
            base.OnCreateView(inflater, container, savedInstanceState);
            Android.Views.View gridView = this.BindingInflate(Resource.Layout.view_inputs, null);
            return gridView;
        }
    }
}
