/*
 * Shows the no-search-results screen as a fragment tied to KazooViewModel. OnCreateView only runs
 * the base setup and then binding-inflates the layout with no parent, so everything on screen
 * comes from that layout's bindings.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using KazooAndroid;
using Kazoo.Core;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel),0)]
    [Register("uk.co.peldevio.kazoo.NoSearchResultsView")]
    public class NoSearchResultsView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.no_search_results_view, null);

            return view;
        }

        
    }
}
