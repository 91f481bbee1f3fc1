/*
 * Supplies the drawables used by the base Picasso image view: activity_home_none as the
 * placeholder and as the image shown for an empty URL, and NoPhotoAvailableMedium when a load
 * fails.
 */
using Android.Content;
using Android.Util;

namespace KazooAndroid.Controls
{
    public class DefaultPicassoImageView : PicassoImageView
    {
        public DefaultPicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DefaultPicassoImageView(Context context) : base(context)
        {
        }

        protected override int DefaultImage 
        {
            get 
            {
                return Resource.Drawable.activity_home_none;
            }
        }

        protected override int ErrorImage 
        {
            get 
            {
                return Resource.Drawable.NoPhotoAvailableMedium;
            }
        }
    }
}
