/*
 * Image view whose placeholder, empty-URL image and load-failure image are all the input_image
 * drawable, so an input's picture looks the same whether loading, missing or failed.
 */
using Android.Content;
using Android.Util;

namespace KazooAndroid.Controls
{
    public class InputPicassoImageView : PicassoImageView
    {
        public InputPicassoImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public InputPicassoImageView(Context context) : base(context)
        {
        }

        protected override int DefaultImage 
        {
            get 
            {
                return Resource.Drawable.input_image;
            }
        }

        protected override int ErrorImage 
        {
            get 
            {
                return Resource.Drawable.input_image;
            }
        }
    }
}
