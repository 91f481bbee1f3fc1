/*
 * Colours every row the MvvmCross adapter builds with one of two app colour resources, alternating
 * by position, using the context saved at construction.
 */
using Android.Content;
using Android.Graphics;

using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

using Color = Android.Graphics.Color;
using Fragment = Android.Support.V4.App.Fragment;

namespace KazooAndroid.Controls
{
    public class AlternatingListAdapter : MvxAdapter
    {
        private Context iContext;

        public AlternatingListAdapter(Context aContext, IMvxAndroidBindingContext aBindingContext) : base(aContext, aBindingContext)
        {
            iContext = aContext;
        }

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent)
        {
            global::Android.Views.View lView = base.GetView(position, convertView, parent);

            // Odd positions take the artist background and even ones the title background, e.g.
            // position 0 is title-coloured and 1 artist-coloured; recycled views are recoloured on
            // each call, so no old colour carries over.
            int lCol = (position % 2 != 0) ? Android.Support.V4.Content.ContextCompat.GetColor(iContext, Resource.Color.mediabarArtistBackground) :
                                            Android.Support.V4.Content.ContextCompat.GetColor(iContext, Resource.Color.mediabarTitleBackground);

            Color lColor = new Color(lCol);
            lView.SetBackgroundColor(lColor);
            return lView;
        }
    }
}
