/*
 * Footer fragment that shows the now-playing layout and keeps its progress bar at the view model's
 * Seconds out of Duration. The handler is added in OnStart and removed in OnStop, so updates
 * happen only while the fragment is started. The bar starts disabled and becomes enabled the first
 * time a new maximum is applied.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using KazooAndroid.Controls;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using MvvmCross.Core.ViewModels;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.NowPlayingFooterView")]
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    public class NowPlayingFooterView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_footer_nowplaying, null);
            var progressbar = view.FindViewById<ProgressBar>(Resource.Id.pro_np_duration);
            // Disabled until UpdateProgress sets a Max that differs from the current one.
            progressbar.Enabled = false;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            var viewModelMvx = this.ViewModel as MvxViewModel;
            if (viewModelMvx != null)
            {
                // Paired with the removal in OnStop, so the handler is attached only while the
                // fragment is started.
                viewModelMvx.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        public override void OnStop()
        {
            var viewModelMvx = this.ViewModel as MvxViewModel;
            if (viewModelMvx != null)
            {
                viewModelMvx.PropertyChanged -= OnViewModelPropertyChanged;
            }

            base.OnStop();
        }

        void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both Duration and Seconds changes lead to the same refresh, because the bar needs
            // both values.
            if (e.PropertyName == "Duration")
            {
                this.UpdateProgress();
            }
            else if (e.PropertyName == "Seconds")
            {
                this.UpdateProgress();
            }
        }

        void UpdateProgress()
        {
            // Changes are received through MvxViewModel, but the values are read from
            // NowPlayingFooterViewModel; a view model of another type leaves the bar as it is.
            var viewModel = this.ViewModel as NowPlayingFooterViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Values above int.MaxValue are clamped to 2147483647 before the int cast, so they
            // cannot wrap to negative numbers.
            var progress = (int)Math.Min((long)int.MaxValue, viewModel.Seconds);
            var max = (int)Math.Min((long)int.MaxValue, viewModel.Duration);
            var seekbar = this.View.FindViewById<ProgressBar>(Resource.Id.pro_np_duration);
            // Post queues the update onto the bar's UI thread, so this can be called from
            // whichever thread raises the property change.
            seekbar.Post(() =>
            {
                // Max and Enabled are written only when the maximum changes; Progress is written
                // every time.
                if (seekbar.Max != max)
                {
                    seekbar.Max = max;
                    seekbar.Enabled = true;
                }
                seekbar.Progress = progress;
            });
        }
    }
}
