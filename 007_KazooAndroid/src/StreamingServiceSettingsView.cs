/*
 * Shows the settings of the selected streaming tile in a dialog titled with that tile's name.
 */
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using Kazoo.Core;
using MvvmCross.Platform;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using System;
using Peldevio.Kazoo;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Android.Runtime.Register("uk.co.peldevio.kazoo.StreamingServiceSettingsView")]
    public class StreamingServiceSettingsView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            var streamingServiceView = this.BindingInflate(Resource.Layout.StreamingServiceSettingsView, null);
            // The model is resolved from the MvvmCross container each time the dialog is built, so
            // the title reflects the tile selected at that moment.
            var model = Mvx.Resolve<IModel>();
            var streamingTileBuilder = new AlertDialog.Builder(Activity);
            var dialogTitleFormat = Android.App.Application.Context.GetString(Resource.String.streaming_service_settings_title_format);
            // The selected tile's title fills the streaming_service_settings_title_format string.
            // A tile must be selected when the dialog is built, since the chain reads through
            // SelectedTile.
            streamingTileBuilder.SetTitle(string.Format(dialogTitleFormat, model.Tiles.SelectedTile.Value.Value.Title.Value));
            streamingTileBuilder.SetView(streamingServiceView);
            return streamingTileBuilder.Create();
        }
    }
}
