/*
 * Full-screen now-playing activity. It arranges its layout by screen orientation, opens the
 * transport and volume fragments through the navigation controller, and slides in and out.
 * Dragging one seek bar sends a seek command, while another bar follows Seconds over Duration
 * while the activity is started. The options menu shows a favourite or remove-favourite item kept
 * in step with CanFavourite and IsFavourited. InitBindings runs in OnCreate, so iViewModel is set
 * before OnStart subscribes.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Views;
using KazooAndroid.Controls;
using Kazoo.Core;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.NowPlayingFullscreenActivity", Label = "@string/now_playing_fullscreen", Icon = "@drawable/Icon")]
    public class NowPlayingFullscreenView : SuspendableChildFragmentActivity
    {
        /// <summary>
        /// Set in InitBindings; null when the view model is of another type, in which case progress
        /// updates are skipped.
        /// </summary>
        NowPlayingFullscreenViewModel iViewModel;
        /// <summary>
        /// Last known CanFavourite value, used to ignore IsFavourited changes while favouriting is
        /// not allowed.
        /// </summary>
        bool iCanFavourite;
        /// <summary>
        /// Kept so OnOptionsItemSelected can toggle the same menu that was created.
        /// </summary>
        IMenu iMenu;
        /// <summary>
        /// Kept so the same delegate can be removed when the menu is rebuilt and in OnDestroy.
        /// </summary>
        System.ComponentModel.PropertyChangedEventHandler iMenuPropertyChangedHandler;

        protected override void OnCreate(Bundle bundle)
        {
            this.OnCreateWithToolBar(bundle, Resource.Layout.activity_nowplaying);
            this.InitBindings();
            var layout = this.FindViewById<LinearLayout>(Resource.Id.layout_fullscreenWithVolume);
            // Landscape lays the controls side by side; every other orientation stacks them.
            if (this.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                // special case for phone in landscape - arrange with controls on left slightly in the middle of the screen
                layout.Orientation = Android.Widget.Orientation.Horizontal;
            }
            else
            {
                layout.Orientation = Android.Widget.Orientation.Vertical;
            }

            // These two view models are hosted by the fragments tied to
            // NowPlayingFullscreenViewModel, which fill this activity's layout.
            var navigationController = Mvx.Resolve<IModel>().NavigationController;
            navigationController.ShowViewModel<TransportControlsFullscreenViewModel>();
            navigationController.ShowViewModel<VolumeControlFullscreenViewModel>();

            // Slides the screen up on entry; OnClose uses the matching downward pair on exit.
            this.OverridePendingTransition(Resource.Animation.slide_in_up, Resource.Animation.slide_out_up);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (this.iViewModel != null)
            {
                this.iViewModel.PropertyChanged += this.OnViewModelPropertyChanged;
            }
        }

        protected override void OnStop()
        {
            if (this.iViewModel != null)
            {
                this.iViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
            }

            base.OnStop();
        }

        protected override void OnClose()
        {
            base.OnClose();
            OverridePendingTransition(Resource.Animation.slide_in_down, Resource.Animation.slide_out_down);
        }

        /// <summary>
        /// Back goes through OnClose so leaving uses the slide-down animation.
        /// </summary>
        public override void OnBackPressed()
        {
            this.OnClose();
        }

        void InitBindings()
        {
            iViewModel =  this.ViewModel as NowPlayingFullscreenViewModel;
            var seekbarNowplaying = this.FindViewById<SeekBarHint>(Resource.Id.seekbar_np);

            seekbarNowplaying.Seeked += (s, e) =>
                {
                    // A seek is sent only when the track can be seeked. The position sent is where
                    // the bar was dragged to, in seconds.
                    if (iViewModel.CanSeek)
                    {
                        // The bar position is sent as an unsigned number of seconds.
                        iViewModel.CommandSeekSeconds.Execute((uint)((ProgressEventArgs)e).Progress);
                    }
                };
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.module_favourite, menu);
            iMenu = menu;

            // Both favourite items start from the current CanFavourite and IsFavourited state.
            iCanFavourite = iViewModel.CanFavourite;
            menu.FindItem(Resource.Id.action_favourite).SetVisible(iCanFavourite && !iViewModel.IsFavourited);
            menu.FindItem(Resource.Id.action_removefavourite).SetVisible(iCanFavourite && iViewModel.IsFavourited);

            // The handler captures the menu, so each menu creation replaces the previous one.
            iViewModel.PropertyChanged -= iMenuPropertyChangedHandler;
            iMenuPropertyChangedHandler = (sender, e) =>
                {
                    if (e.PropertyName == "IsFavourited")
                    {
                        // While favouriting is not allowed, both items stay hidden whatever
                        // IsFavourited becomes.
                        if (iCanFavourite)
                        {
                            menu.FindItem(Resource.Id.action_favourite).SetVisible(!iViewModel.IsFavourited);
                            menu.FindItem(Resource.Id.action_removefavourite).SetVisible(iViewModel.IsFavourited);

                        }
                    }
                    else if (e.PropertyName == "CanFavourite")
                    {
                        // The cache is updated first so later IsFavourited changes use the new
                        // value.
                        iCanFavourite = iViewModel.CanFavourite;

                        menu.FindItem(Resource.Id.action_favourite).SetVisible(iViewModel.CanFavourite && !iViewModel.IsFavourited);
                        menu.FindItem(Resource.Id.action_removefavourite).SetVisible(iViewModel.CanFavourite && iViewModel.IsFavourited);
                    }
                };
            iViewModel.PropertyChanged += iMenuPropertyChangedHandler;

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Removes the menu handler; the progress handler was already removed in OnStop.
        /// </summary>
        protected override void OnDestroy()
        {
            if (iViewModel != null)
            {
                iViewModel.PropertyChanged -= iMenuPropertyChangedHandler;
            }
            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var viewModel = this.ViewModel as NowPlayingFullscreenViewModel;

            switch (item.ItemId)
            {
                case Resource.Id.action_favourite:
                    // The items are flipped before the command runs; when IsFavourited later
                    // changes, the handler sets the same state again.
                    iMenu.FindItem(Resource.Id.action_favourite).SetVisible(false);
                    iMenu.FindItem(Resource.Id.action_removefavourite).SetVisible(true);
                    viewModel.CommandFavourite.Execute(null);
                    return true;

                case Resource.Id.action_removefavourite:
                    iMenu.FindItem(Resource.Id.action_favourite).SetVisible(true);
                    iMenu.FindItem(Resource.Id.action_removefavourite).SetVisible(false);
                    viewModel.CommandUnFavourite.Execute(null);
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Duration")
            {
                this.UpdateProgress();
            }
            else if (e.PropertyName == "Seconds")
            {
                this.UpdateProgress();
            }
        }

        /// <summary>
        /// Applies the clamped Seconds and Duration to the view with id seek_bar; values above
        /// int.MaxValue become int.MaxValue.
        /// </summary>
        void UpdateProgress()
        {
            if(this.iViewModel == null)
            {
                return;
            }

            var progress = (int)Math.Min((long)int.MaxValue, iViewModel.Seconds);
            var max = (int)Math.Min((long)int.MaxValue, iViewModel.Duration);
            var seekbar = this.FindViewById<SeekBar>(Resource.Id.seek_bar);
            // Queued onto the bar's UI thread, so property changes from any thread can trigger it.
            seekbar.Post(() =>
            {
                
                if (seekbar.Max != max)
                {
                    seekbar.Max = max;
                }

                seekbar.Progress = progress;
            });
        }
    }
}
