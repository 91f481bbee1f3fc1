/*
 * Shows the volume controls as a dialog. CreateDialogView inflates the bound layout, creates a
 * VolumeViewModel from the resolved IModel, connects the rotary control to it, orients the
 * container to match the screen, then shows and sizes the dialog. SetDialogSize runs again
 * whenever IsMultiroom changes, switching between the multiroom and single-room sizes.
 * RotaryControlListener forwards mute and step changes to the view model's commands.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using Android.Widget;
using Kazoo.Core;
using CyreTro.Os.App;
using Android.Runtime;
using Android.Content.Res;
using Android.Graphics;

namespace KazooAndroid
{
    public class VolumeViewBase : SuspendableDialogFragment
    {
        public Controls.RotaryControl RotaryControl { get; set; }
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            var ignored = this.BindingInflate(Resource.Layout.volume_view, null);
            var listView = ignored.FindViewById<MvvmCross.Binding.Droid.Views.MvxListView>(Resource.Id.volume_list);
            // Checks the first row of the volume list when the dialog is created.
            listView.SetItemChecked(0, true);

            var builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetView(ignored);

            // The view model is created here rather than supplied by the framework, and it must
            // exist before the listener below is built from it.
            ViewModel = new VolumeViewModel(Mvx.Resolve<IModel>());

            RotaryControlListener listener = new RotaryControlListener(ViewModel as VolumeViewModel);
            RotaryControl = ignored.FindViewById<Controls.RotaryControl>(Resource.Id.volume_rotary_control);
            RotaryControl.SetListener(listener);

            var volumeContainer = ignored.FindViewById<LinearLayout>(Resource.Id.volume_container);
            // Portrait stacks the container's children vertically; any other orientation lays them
            // out horizontally.
            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                volumeContainer.Orientation = Android.Widget.Orientation.Vertical;
            }
            else
            {
                volumeContainer.Orientation = Android.Widget.Orientation.Horizontal;
            }

            var dialog = builder.Create();

            dialog.Window.Attributes.Gravity = GravityFlags.Bottom | GravityFlags.Right;
            // The dialog is shown before SetDialogSize, so the size is applied to the window once
            // it is displayed.
            dialog.Show();
            SetDialogSize(dialog);

            (ViewModel as VolumeViewModel).PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsMultiroom")
                {
                    SetDialogSize(dialog);
                }
            };

            return dialog;
        }

        /// <summary>
        /// Positions and sizes the dialog. Multiroom in landscape is 600 by 300 dp. Multiroom in
        /// portrait is 380 dp wide and 1.3 times min(display width, 380) dp high; for example, a
        /// 1080-pixel display gives 380 and a height of 494 dp. Single room is 400 by 300 dp with a
        /// 60 dp Y offset.
        /// </summary>
        private void SetDialogSize(AlertDialog aAlertDialog)
        {
            if (ViewModel != null)
            {
                aAlertDialog.Window.Attributes.X = 0;
                aAlertDialog.Window.Attributes.Y = (int)Resources.GetDimension(Resource.Dimension.volume_popup_bottom_offset);
                // on multiroom width is preset according to max extent of the rotary, and height is proporational relative to width
                if ((ViewModel as VolumeViewModel).IsMultiroom)
                {
                    // special cased layout for landscape multi room
                    if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
                    {
                        aAlertDialog.Window.SetLayout(Helper.DpToPx(600), Helper.DpToPx(300));
                    }
                    else
                    {
                        // Set dialog height to 1.3 x width
                        var display = aAlertDialog.Window.WindowManager.DefaultDisplay;
                        Point size = new Point();
                        display.GetSize(size);
                        // The display width is in pixels but is compared with 380 and then
                        // converted with DpToPx as if it were dp.
                        var width = Math.Min(size.X, 380);
                        aAlertDialog.Window.SetLayout(Helper.DpToPx(380), Helper.DpToPx((int)(width * 1.3)));
                        return;
                    }
                }
                else
                {
                    aAlertDialog.Window.Attributes.X = 0;
                    aAlertDialog.Window.Attributes.Y = Helper.DpToPx(60); // Hardcoded as slider overrides so resource dimen has no effect
                    aAlertDialog.Window.SetLayout(Helper.DpToPx(400), Helper.DpToPx(300));
                }
            }
        }
    }

    public class RotaryControlListener : IRotaryControlListener
    {
        private VolumeViewModel iVolumeViewModel;

        public RotaryControlListener(VolumeViewModel aVolumeViewModel)
        {
            iVolumeViewModel = aVolumeViewModel;
        }

        /// <summary>
        /// The rotary control's boolean state is passed straight to the mute command; the step
        /// methods pass null to their commands.
        /// </summary>
        public void StateChanged(bool aState)
        {
            iVolumeViewModel.CommandMute.Execute(aState);
        }

        public void IncrementStep()
        {
            iVolumeViewModel.CommandIncrement.Execute(null);
        }

        public void DecrementStep()
        {
            iVolumeViewModel.CommandDecrement.Execute(null);
        }
    }
}
