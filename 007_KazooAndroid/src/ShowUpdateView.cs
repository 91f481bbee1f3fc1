/*
 * Builds the new-version dialog, whose button opens the app's page in a store app. The link scheme
 * is picked once, when the dialog is built: the Amazon scheme when the store name from
 * Helper.GetStore contains "amazon", and the market scheme otherwise. The package name fills the
 * placeholder at click time.
 */
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Kazoo.Core;
using Android.Content.PM;
using System;
using Android.Runtime;
using Exception = System.Exception;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.ShowUpdateView")]
    [MvxFragment(typeof(KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    public class ShowUpdateView : SuspendableDialogFragment
    {
        protected override Android.App.Dialog CreateDialogView(Android.OS.Bundle savedInstanceState)
        {
            var inflatedView = this.BindingInflate(Resource.Layout.ShowUpdateView, null);
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.new_version_available);
            builder.SetView(inflatedView);

            var store = Helper.GetStore();
            var url = "market://details?id={0}";
            // Contains is case-sensitive, so only a lower-case "amazon" in the store name selects
            // the Amazon link.
            if (store.Contains("amazon"))
            {
                url = "amzn://apps/android?p={0}";
            }

            // The handler captures url, so every press uses the scheme chosen when the dialog was
            // built.
            inflatedView.FindViewById<Button>(Resource.Id.UpdateButton).Click += (s, e) =>
            {
                var intent = new Intent(Intent.ActionView);
                var globals = Mvx.Resolve<MvvmCross.Platform.Droid.IMvxAndroidGlobals>();
                intent.SetData(Android.Net.Uri.Parse(string.Format(url, globals.ApplicationContext.PackageName)));
                try
                {
                    StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                    // No installed store app can handle the link.
                }
            };
                        
            return builder.Create();
        }

    }
}
