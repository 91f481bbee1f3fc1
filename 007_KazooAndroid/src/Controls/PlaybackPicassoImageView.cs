/*
 * Image view whose placeholder, empty-URL image and load-failure image are all
 * activity_playback_artwork, so playback artwork falls back to one picture whether loading,
 * missing or failed.
 */
using Android.Content;
using Android.Util;

namespace KazooAndroid.Controls
{
    public class PlaybackPicassoImageView : PicassoImageView
    {
        public PlaybackPicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PlaybackPicassoImageView(Context context) : base(context)
        {
        }

        protected override int DefaultImage 
        {
            get 
            {
                return Resource.Drawable.activity_playback_artwork;
            }
        }

        protected override int ErrorImage 
        {
            get 
            {
                return Resource.Drawable.activity_playback_artwork;
            }
        }
    }
}
