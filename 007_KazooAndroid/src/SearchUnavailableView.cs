/*
 * Shows the search-unavailable screen as a fragment tied to KazooViewModel. OnCreateView only runs
 * the base setup and then binding-inflates the layout with no parent, so everything on screen
 * comes from that layout's bindings.
 */
using MvvmCross.Droid.Shared.Attributes;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using KazooAndroid;
using Kazoo.Core;
using MvvmCross.Binding.Droid.Views;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.SearchUnavailableView")]

    public class SearchUnavailableView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.search_unavailable_view, null);

            return view;
        }
    }
}
