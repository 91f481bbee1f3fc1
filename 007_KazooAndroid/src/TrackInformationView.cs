/*
 * Activity that shows the track-information layout under a toolbar and adds nothing else.
 */
using Android.App;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Widget;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.TrackInformationActivity", Label = "@string/information", Icon = "@drawable/Icon")]
    public class TrackInformationView : SuspendableChildActivity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            this.OnCreateWithToolBar(bundle, Resource.Layout.activity_trackinformation);
        }
    }
}
