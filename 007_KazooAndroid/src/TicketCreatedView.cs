/*
 * Fragment shown after a ticket has been created. Its attribute ties it to RequestTicketViewModel,
 * and it only inflates the TicketCreatedView layout with bindings against that view model. The
 * base OnCreateView runs first, but the bound layout is what gets returned.
 */
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Views;
using System;
using Android.Support.V7.Widget;
using Android.Runtime;
using Exception = System.Exception;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.TicketCreatedView")]
    [MvxFragment(typeof(RequestTicketViewModel), Resource.Id.content_frame, addToBackStack:false)]
    public class TicketCreatedView : SuspendableFragment
    {
        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.TicketCreatedView, null);
        }
    }
}
