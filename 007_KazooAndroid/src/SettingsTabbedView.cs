/*
 * Declares the settings activity with its title and icon; all its tab behaviour comes from
 * SuspendableTabsActivity.
 */
using Kazoo.Core;
using Android.App;
using Android.Runtime;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.SettingsTabbedView", Label = "@string/action_settings", Icon = "@drawable/Icon")]
    public class SettingsTabbedView : SuspendableTabsActivity
    {

    }
}
