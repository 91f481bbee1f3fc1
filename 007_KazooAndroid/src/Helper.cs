/*
 * Small Android UI helpers: picking the app-store link from the installer package, turning dp into
 * pixels, and letting a "more" button open and close a contextual action mode for a media item.
 * FeatureToggle holds a static switch that can be changed at runtime.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Kazoo.Core;
using Kazoo.Core.Models;
using Kazoo.Core.Playlists;
using MvvmCross.Platform;
using CyreTro.Os.App;
using Application = Android.App.Application;
using Uri = Android.Net.Uri;

namespace KazooAndroid
{
    public class FeatureToggle
    {
        public static bool kDrawerWithTilesToggle = true;
    }

    public class Helper
    {
        public static string GetStore()
        {
            // Context and package manager come from the MvvmCross Android globals, so this only
            // works after MvvmCross setup.
            var globals = Mvx.Resolve<MvvmCross.Platform.Droid.IMvxAndroidGlobals>();
            var manager = globals.ApplicationContext.PackageManager;
            var install = manager.GetInstallerPackageName(globals.ApplicationContext.PackageName);
            var download = Application.Context.GetString(Resource.String.link_playStore);
            // Uses the Play Store link unless the installer package name contains "amazon". A null
            // installer name keeps the Play Store link.
            if (install != null && install.Contains("amazon"))
            {
                download = Application.Context.GetString(Resource.String.link_amazonStore);
            }
            return download;
        }

        public static int DpToPx(int dp)
        {
            float density = Mvx.Resolve<MvvmCross.Platform.Droid.IMvxAndroidGlobals>().ApplicationContext.Resources.DisplayMetrics.Density;
            // Multiplies by screen density and rounds to even: 11 dp at density 1.5 is 16.5, which
            // Math.Round turns into 16.
            return (int)Math.Round(dp * density);
        }

        public static void AttachActionModeToMediaDatum(Android.Views.View aMoreButton, IMediaEndpointViewModel aMediaEndpointViewModel, Func<IMediaDatum> aGetMediaDatum, Android.Views.View aView, Action<ActionMode> aCallback)
        {
            // Captured by the click handler and by the close callbacks. It is the only state
            // shared between clicks.
            ActionMode actionMode = null;

            aMoreButton.Click += (s, e) =>
            {
                // Each click toggles the mode. With none open it marks the button activated,
                // starts a mode and reports it through aCallback; with one open it finishes it and
                // reports null.
                if (actionMode == null)
                {
                    aMoreButton.Activated = true;
                    if (aMediaEndpointViewModel is EditPlaylistViewModel)
                    {
                        // Edit-playlist view models get their own action mode. The close callback
                        // resets the captured state, so a mode dismissed in some other way still
                        // lets the next click start a new one.
                        actionMode = aView.StartActionMode(new EditPlaylistActionMode(aMediaEndpointViewModel as EditPlaylistViewModel, () =>
                        {
                            actionMode = null;
                            aMoreButton.Activated = false;
                            aCallback(null);
                        }));
                        aCallback(actionMode);
                        return;
                    }

                    // aGetMediaDatum runs at click time, so the mode gets the item that is current
                    // at that moment.
                    actionMode = aView.StartActionMode(new MediaEndpointActionMode(aMediaEndpointViewModel, aGetMediaDatum(), () =>
                    {
                        actionMode = null;
                        aMoreButton.Activated = false;
                        aCallback(null);
                    }));                    
                    aCallback(actionMode);
                    return;
                }

                aMoreButton.Activated = false;
                actionMode.Finish();
                actionMode = null;
                aCallback(null);
            };
        }

        public static void AttachActionModeToHeader(Android.Views.View aMoreButton, IMediaEndpointViewModel aMediaEndpointViewModel, Android.Views.View aView, Action<ActionMode> aCallback)
        {
            // Uses the view model's Metadata, read on each click, as the media item.
            AttachActionModeToMediaDatum(aMoreButton, aMediaEndpointViewModel, () => aMediaEndpointViewModel.Metadata, aView,  aCallback);
        }
    }
}
