/*
 * Shows the Spotify view model's bound layout in a plain alert dialog. When the dialog is
 * dismissed, the view model's close command runs if the view model is a SpotifyViewModel.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Android.Runtime.Register("uk.co.peldevio.kazoo.SpotifyView")]
    public class SpotifyView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            var spotifyView = this.BindingInflate(Resource.Layout.SpotifyView, null);
            
            var builder = new AlertDialog.Builder(Activity);
            builder.SetView(spotifyView);
            return builder.Create();
        }

        public SpotifyViewModel SpotifyViewModel => ViewModel as SpotifyViewModel;

        public override void OnDismiss(IDialogInterface dialog)
        {
            // Because the call is null-conditional, dismissal with a view model of another type
            // skips the command but still runs the base handling.
            SpotifyViewModel?.CommandClose.Execute(null);
            base.OnDismiss(dialog);
        }

    }
}
