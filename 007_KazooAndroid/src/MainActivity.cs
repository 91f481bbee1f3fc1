/*
 * Launcher entry point that shows the splash layout while MvvmCross initialises; NoHistory keeps
 * it out of the back stack once the next activity opens.
 */
using Android.Runtime;
using Android.Content.PM;

using MvvmCross.Droid.Views;
using Android.App;

namespace KazooAndroid
{
    [Activity(
        Name = "uk.co.peldevio.kazoo.MainActivity",
        Theme = "@style/SplashTheme",
        Label = "@string/ApplicationName"
        , MainLauncher =true
        , Icon="@drawable/Icon"
        ,NoHistory =  true
        ,LaunchMode = LaunchMode.SingleTask
        )]
    public class MainActivity : MvxSplashScreenActivity
    {
        public MainActivity() : base(Resource.Layout.splash) { }
    }
}
