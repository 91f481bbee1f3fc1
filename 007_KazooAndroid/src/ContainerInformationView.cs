/*
 * Activity that shows container information; OnCreate passes the saved bundle and this layout to
 * the base class's toolbar setup helper.
 */
using Android.App;
using Android.OS;

namespace KazooAndroid
{
    [Activity (Label = "@string/information", Name="uk.co.peldevio.kazoo.ContainerInformationActivity", Icon= "@drawable/Icon")]			
    public class ContainerInformationView : SuspendableChildActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithToolBar(bundle, Resource.Layout.ContainerInformationView);
        }
    }
}
