/*
 * Activity base that inflates a given layout and installs its toolbar as the support action bar.
 * It treats the toolbar's up button as a close: it tells the presenter the activity is closing,
 * then finishes the activity.
 */
#region Using Directives

using System.Reactive.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;

using Android.Runtime;

using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;

#endregion

namespace KazooAndroid
{
	public class SuspendableChildActivity  : SuspendableActivity
	{
		public void OnCreateWithToolBar (Bundle bundle, int resource)
		{
			base.OnCreate (bundle);
			SetContentView(resource);


			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
			SetSupportActionBar (toolbar);
			toolbar.NavigationClick += delegate {
				this.Presenter.ActivityClosing(this);
				this.Finish();
			};
			this.SupportActionBar.SetDisplayHomeAsUpEnabled (true);
		}
	}
}
