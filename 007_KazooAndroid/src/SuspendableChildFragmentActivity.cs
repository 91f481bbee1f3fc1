using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace KazooAndroid
{
    /// <summary>
    /// A base activity that places its own support toolbar, so it still works when shown as a child
    /// of another activity.
    /// </summary>
    public class SuspendableChildFragmentActivity : SuspendableFragmentActivity
    {
        /// <summary>
        /// Call this in place of OnCreate. The layout must hold a support Toolbar with the id
        /// ChildFragmentToolbar, or the toolbar will be null and the handler setup throws.
        /// </summary>
        public void OnCreateWithToolBar(Bundle bundle, int resource)
        {
            base.OnCreate(bundle);
            SetContentView(resource);

            // KZD-2639.  Activity could be displayed as a child fragment of a second activity.
            // In this case, the support action bar will still be housed within the first activity.
            // This means that the SetSupportActionBar() call will fail, since it will find the
            // FindViewById<Android.Widget.Toolbar>() call will return null.  Use the support Toolbar
            // widget instead, and attach to our own custom toolbar view.
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.ChildFragmentToolbar);
            SetSupportActionBar(toolbar);
            // The up arrow tells the presenter first and then calls OnClose, which derived classes
            // may override to close differently.
            toolbar.NavigationClick += (s, e) =>
            {
                Presenter.ActivityClosing(this);
                OnClose();
            };
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        protected virtual void OnClose()
        {
            Finish();
        }
    }
}
